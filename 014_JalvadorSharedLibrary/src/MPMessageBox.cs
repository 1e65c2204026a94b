/*
 * Shows themed, modal task dialogs, built on the Sid.Windows.Controls TaskDialog, with a colored
 * header, an icon and a system sound chosen by an Outlook value. Every public Show overload fills
 * in default values and funnels into Show(Window, MP3MessageBoxInitializationHandler). That method
 * creates the dialog, lets a callback fill an Initializer, and copies its fields onto the dialog.
 * It then applies the outlook styling, attaches the dialog to the parent window and blocks until
 * the dialog closes. SetApplicationStyle stores a title and icon in static fields, and these
 * override the defaults for every later dialog.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Sid.Windows.Controls;
using System.Windows.Interop;
using System.Media;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
  public class MPMessageBox
  {
    /// <summary>
    /// The header brushes are looked up in the application resources when the class is first used,
    /// so Application.Current must exist and hold these keys by then. FindResource throws when a
    /// key is missing, and "as Brush" gives null when a resource is not a Brush.
    /// </summary>
    public static Brush s_WarningFrg    = Application.Current.FindResource( new ComponentResourceKey( typeof( MPMessageBox ), "MsgBoxWarningFrgBrush" ) ) as Brush;
    public static Brush s_WarningBkg    = Application.Current.FindResource( new ComponentResourceKey( typeof( MPMessageBox ), "MsgBoxWarningBkgBrush" ) ) as Brush;
    public static Brush s_InformationFrg = Application.Current.FindResource( new ComponentResourceKey( typeof( MPMessageBox ), "MsgBoxInformationFrgBrush" ) ) as Brush;
    public static Brush s_InformationBkg = Application.Current.FindResource( new ComponentResourceKey( typeof( MPMessageBox ), "MsgBoxInformationBkgBrush" ) ) as Brush;
    public static Brush s_ErrorFrg      = Application.Current.FindResource( new ComponentResourceKey( typeof( MPMessageBox ), "MsgBoxErrorFrgBrush" ) ) as Brush;
    public static Brush s_ErrorBkg      = Application.Current.FindResource( new ComponentResourceKey( typeof( MPMessageBox ), "MsgBoxErrorBkgBrush" ) ) as Brush;
    public static Brush s_QuestionFrg   = Application.Current.FindResource( new ComponentResourceKey( typeof( MPMessageBox ), "MsgBoxQuestionFrgBrush" ) ) as Brush;
    public static Brush s_QuestionBkg   = Application.Current.FindResource( new ComponentResourceKey( typeof( MPMessageBox ), "MsgBoxQuestionBkgBrush" ) ) as Brush;

    /// <summary>
    /// An empty title keeps the title that SetOutlook sets, and a null icon keeps the window's
    /// default icon.
    /// </summary>
    private static string s_appTitle = String.Empty;
    private static Uri s_appIcon     = null;

    public enum Outlook
    {
      Warning = 0,
      Information,
      Error,
      Question
    };

    /// <summary>
    /// Only later calls pick up these values, since they are read each time a dialog is shown.
    /// </summary>
    public static void SetApplicationStyle( string appTitle, Uri appIcon )
    {
      s_appTitle = appTitle;
      s_appIcon = appIcon;
    }

    public static TaskDialogResult Show( Outlook outlook, Window parent, object header, object content, object detail, object footer, TaskDialogIcon footerIcon, string[] customButtons, TaskDialogResult defaultResult )
    {
      return
        _Show( outlook, parent, header, content, detail, footer, footerIcon, customButtons, defaultResult );
    }

    public static TaskDialogResult Show( Outlook outlook, Window parent, object header, object content, object detail, object footer, TaskDialogIcon footerIcon, string customButton, TaskDialogResult defaultResult )
    {
      return
        _Show( outlook, parent, header, content, detail, footer, footerIcon, customButton, defaultResult );
    }

    public static TaskDialogResult Show( Outlook outlook, Window parent, object header, object content, object detail, object footer, TaskDialogIcon footerIcon, TaskDialogButton button, TaskDialogResult defaultResult )
    {
      return
        _Show( outlook, parent, header, content, detail, footer, footerIcon, button, defaultResult );
    }

    /// <summary>
    /// Takes the button argument as object so that a TaskDialogButton, one custom caption or an
    /// array of captions share one path; Show(Window, handler) then tells them apart by runtime
    /// type.
    /// </summary>
    private static TaskDialogResult _Show( Outlook outlook, Window parent, object header, object content, object detail, object footer, TaskDialogIcon footerIcon, object button, TaskDialogResult defaultResult )
    {
      return
        Show( parent, d =>
                      {
                        d.outlook = outlook;
                        d.header = header;
                        d.content = content;
                        d.detail = detail;
                        d.footer = footer;
                        d.footerIcon = footerIcon;
                        d.button = button;
                        d.defaultResult = defaultResult;
                      } );
    }

    public static TaskDialogResult Show( Outlook outlook, Window parent, object header, object content, TaskDialogButton button, TaskDialogResult defaultResult )
    {
      return
        Show( outlook, parent, header, content, null, null, TaskDialogIcon.None, button, defaultResult );
    }

    public static TaskDialogResult Show( Outlook outlook, Window parent, object header, object content )
    {
      return
        Show( outlook, parent, header, content, null, null, TaskDialogIcon.None, TaskDialogButton.OK, TaskDialogResult.OK );
    }

    /// <summary>
    /// Message-box form called with named arguments (Window:, Title:, Text:, Buttons:, DefaultResult:); shown as a warning.
    /// </summary>
    public static TaskDialogResult Show( Window Window, object Title, object Text, TaskDialogButton Buttons = TaskDialogButton.OK, TaskDialogResult DefaultResult = TaskDialogResult.OK )
    {
      return
        Show( Outlook.Warning, Window, Title, Text, Buttons, DefaultResult );
    }

    public static TaskDialogResult Show( Outlook outlook, Window parent, object header, object content, object detail )
    {
      return
        Show( outlook, parent, header, content, detail, null, TaskDialogIcon.None, TaskDialogButton.OK, TaskDialogResult.OK );
    }

    /// <summary>
    /// Only the first three entries of userButtons become captions, and the captions are shown in
    /// array order.
    /// </summary>
    public static TaskDialogResult Show( Outlook outlook, Window parent, object header, object content, string[] userButtons, TaskDialogResult defaultResult )
    {
      return
        Show( outlook, parent, header, content, null, null, TaskDialogIcon.None, userButtons, defaultResult );
    }

    /// <summary>
    /// Maps each outlook to a pair of header brushes, a header icon and a system sound. Question
    /// uses the Shield icon and therefore the Question sound. A value outside the enum leaves the
    /// brushes null and the icon None, which still plays the Asterisk sound. It also sets a
    /// localized default title and hides the dialog from the taskbar, but Show may change both
    /// afterwards.
    /// </summary>
    public static void SetOutlook( TaskDialog dialog, Outlook outlook )
    {
      Brush msgBoxHeaderFrg = null;
      Brush msgBoxHeaderBkg = null;
      TaskDialogIcon tdIcon = TaskDialogIcon.None;

      switch ( outlook )
      {
        case Outlook.Error:
          msgBoxHeaderFrg = s_ErrorFrg;
          msgBoxHeaderBkg = s_ErrorBkg;
          tdIcon = TaskDialogIcon.Error;
          break;

        case Outlook.Warning:
          msgBoxHeaderFrg = s_WarningFrg;
          msgBoxHeaderBkg = s_WarningBkg;
          tdIcon = TaskDialogIcon.Warning;
          break;

        case Outlook.Information:
          msgBoxHeaderFrg = s_InformationFrg;
          msgBoxHeaderBkg = s_InformationBkg;
          tdIcon = TaskDialogIcon.Information;
          break;

        case Outlook.Question:
          msgBoxHeaderFrg = s_QuestionFrg;
          msgBoxHeaderBkg = s_QuestionBkg;
          tdIcon = TaskDialogIcon.Shield;
          break;
      } // switch ( outlook )

      dialog.HeaderIcon = tdIcon;
      dialog.HeaderBackground = msgBoxHeaderBkg;
      dialog.HeaderForeground = msgBoxHeaderFrg;
      dialog.TaskDialogWindow.Title = Localizable.StrMotionPerfectV3;
      dialog.TaskDialogWindow.ShowInTaskbar = false;

      // The sound is chosen from the icon picked above, not from the outlook, so None, Information
      // and Application all map to Asterisk.
      switch ( tdIcon )
      {
        case TaskDialogIcon.None:
        case TaskDialogIcon.Information:
        case TaskDialogIcon.Application:
          dialog.SystemSound = TaskDialogSound.Asterisk;
          break;

        case TaskDialogIcon.Shield:
          dialog.SystemSound = TaskDialogSound.Question;
          break;

        case TaskDialogIcon.Error:
          dialog.SystemSound = TaskDialogSound.Error;
          break;

        case TaskDialogIcon.Warning:
          dialog.SystemSound = TaskDialogSound.Exclamation;
          break;
      }
    }

    /// <summary>
    /// Lets callers set any field of Initializer, and work directly on the dialog through dlg,
    /// before Show copies the fields onto the dialog.
    /// </summary>
    public delegate void MP3MessageBoxInitializationHandler( Initializer data );

    /// <summary>
    /// Holds the values that Show copies onto the dialog. button may be a TaskDialogButton, a
    /// string or a string[]; any other value, including null, gives a plain OK button.
    /// </summary>
    public class Initializer
    {
      public readonly TaskDialog dlg;
      public Outlook outlook;
      public object header;
      public object content;
      public object detail;
      public object footer;
      public TaskDialogIcon footerIcon;
      public object button;
      public TaskDialogResult defaultResult;

      public Initializer( TaskDialog td )
      {
        dlg = td;
      }
    }

    public static TaskDialogResult Show( Window parent, MP3MessageBoxInitializationHandler initalizer )
    {
      TaskDialog dlg = new TaskDialog();

      Initializer data = new Initializer( dlg );

      // The callback must run before the copying below, because the copying reads every value from
      // data. Settings the callback makes directly on dlg are overwritten wherever they overlap
      // with these fields.
      initalizer( data );

      dlg.DefaultResult = data.defaultResult;
      dlg.Header = data.header;
      dlg.Content = data.content;
      dlg.Detail = data.detail;
      dlg.Footer = data.footer;
      dlg.FooterIcon = data.footerIcon;

      if ( data.button is TaskDialogButton
         )
      {
        dlg.TaskDialogButton = (TaskDialogButton)data.button;
      }
      else
        if ( data.button is string )
        {
          dlg.TaskDialogButton = TaskDialogButton.CustomButtons;
          dlg.Button1Text = data.button as string;
        }
        else
          if ( data.button is string[] )
          {
            string[] buttons = data.button as string[];

            // A longer array is cut to three buttons. For example, { "Save", "Discard" } sets
            // Button1Text and Button2Text and leaves Button3Text unset, while an empty array still
            // selects CustomButtons but sets no captions.
            if ( buttons.Length > 0 )
            {
              dlg.Button1Text = buttons[ 0 ];
            }

            if ( buttons.Length > 1 )
            {
              dlg.Button2Text = buttons[ 1 ];
            }

            if ( buttons.Length > 2 )
            {
              dlg.Button3Text = buttons[ 2 ];
            }

            dlg.TaskDialogButton = TaskDialogButton.CustomButtons;
          }
          else
          {
            dlg.TaskDialogButton = TaskDialogButton.OK;
          }

      // Runs after the button setup and before the parent handling, so the ShowInTaskbar and Title
      // values it sets can be overridden below.
      SetOutlook( dlg, data.outlook );

      TaskDialogWindow win = dlg.TaskDialogWindow;

      // WindowInteropHelper.Handle is IntPtr.Zero when the parent's native window has not been
      // created yet, so such a parent is handled as if there were no parent.
      IntPtr hParent = ( parent != null ) ? new WindowInteropHelper( parent ).Handle : IntPtr.Zero;

      dlg.ParentWindowHandle = hParent;

      // With no parent, the dialog is shown in the taskbar and kept topmost so that the user can
      // still find it.
      if ( hParent == IntPtr.Zero )         // not child ot main MP window
      {
        win.ShowInTaskbar = true;
        win.Topmost = true;
      }
      else
      {
        win.ParentWindow = 
        win.Owner = parent;             
        win.ParentWindowHandle = hParent;   // Keep the alt-tab switch working right in full screen
        win.ShowInTaskbar = false;          // unlike TaskDialog default behavior
      }

      // The application title set through SetApplicationStyle replaces the localized title that
      // SetOutlook put in place.
      if ( !String.IsNullOrEmpty( s_appTitle ) ) dlg.TaskDialogWindow.Title = s_appTitle;

      if ( s_appIcon != null )
      {
        // If the icon resource cannot be loaded or decoded, the exception is swallowed and the
        // window keeps its default icon.
        try
        {
	        System.Windows.Media.Imaging.BitmapFrame frame = 
		        System.Windows.Media.Imaging.BitmapFrame.Create(System.Windows.Application.GetResourceStream(s_appIcon).Stream);
          dlg.TaskDialogWindow.Icon = frame;
        }
        catch ( Exception )
        {
          // do nothing
        }
      }

      // Returns activation to the parent once the dialog closes.
      win.Closed += ( o, e ) =>
                     {
                       if ( parent != null ) parent.Activate();
                     };

      win.ShowDialog();

      // Read only after ShowDialog returns, when the user has closed the dialog.
      return dlg.Result;
    }
  }
}
