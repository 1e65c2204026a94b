/*
 * Runs a modal dialog for entering a new name. Every edit is checked by a replaceable validator,
 * and OK and Return are accepted only while that validator approves the name. A failing validator
 * reports the problem by calling ShowNameProblemTooltip, which pins a tooltip with an icon under
 * the text box. The static ShowRenameDlg helpers create the dialog, install the validator, seed
 * the name and return the edited value only when the user confirms.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using Controls = System.Windows.Controls;
using System.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Interaction logic for RenameDlg.xaml
  /// </summary>
  public partial class RenameDlg : Window
  {
    private Controls.ToolTip _messageWrongName;
    private IconAndMessage   _tooltipContent;
    public CheckNameDelegate CheckName;

    public delegate bool CheckNameDelegate( RenameDlg sender, string name );

    public RenameDlg()
    {
      _messageWrongName = new Controls.ToolTip();

      // Created before InitializeComponent with no message text; ShowNameProblemTooltip supplies
      // the text later.
      _tooltipContent = new IconAndMessage( new BitmapImage( new Uri( "/JalvadorSharedLibrary;component/Images/ProhibitedIcon.png", UriKind.RelativeOrAbsolute ) ), null );

      InitializeComponent();

      // By default empty names are rejected; callers may replace this validator or set it to null
      // to accept any name.
      CheckName = CheckNameEmpty;

      Closed += ( o, e ) =>
                {
                  _messageWrongName.IsOpen = false;
                };

      _messageWrongName.Content = _tooltipContent;
    }

    /// <summary>
    /// Runs the validator on the trimmed name and enables or disables OK to match. A passing name
    /// hides the tooltip, while a failing name leaves the tooltip to the validator, which is
    /// expected to show its own message.
    /// </summary>
    private bool CheckNameOk()
    {
      bool flag = false;

      if ( CheckName == null )
      {
        flag = true;
      }
      else
      {
        if ( CheckName( this, this.ItemName ) )
        {
          _messageWrongName.IsOpen = false;
          flag = true;
        }
        else
        {
          flag = false;
        }
      }

      this.__buttonOK.IsEnabled = flag;

      return flag;
    }

    /// <summary>
    /// Return in the text box confirms the dialog the same way the OK button does, subject to the
    /// same check.
    /// </summary>
    private void OnKeyDown( object sender, KeyEventArgs e )
    {
      if ( ( sender == this.__nameTextBox ) && ( e.Key == Key.Return ) )
      {
        if ( this.CheckNameOk() )
        {
          this.DialogResult = true;
          this.Close();
        }
      }
    }

    private void OnClickOk( object sender, RoutedEventArgs e )
    {
      if ( this.CheckNameOk() )
      {
        this.DialogResult = true;
        this.Close();
      }
    }

    public void ShowNameProblemTooltip( string messageText )
    {
      _tooltipContent.Content = messageText;

      if ( !_messageWrongName.IsOpen )
      {
        _messageWrongName.Placement = PlacementMode.Bottom;
        _messageWrongName.PlacementTarget = __nameTextBox;
        _messageWrongName.IsOpen = true;
      }
    }

    /// <summary>
    /// Reads trimmed text, so "  a " gives "a". Setting a value validates only when it differs from
    /// the raw text box content.
    /// </summary>
    public string ItemName
    {
      get
      {
        return __nameTextBox.Text.Trim();
      }
      set
      {
        if ( __nameTextBox.Text != value )
        {
          __nameTextBox.Text = value;
          CheckNameOk();
        }
      }
    }

    private void Window_Loaded( object sender, RoutedEventArgs e )
    {
      this.__nameTextBox.SelectAll();
      this.__nameTextBox.Focus();
    }

    /// <summary>
    /// An open tooltip stays where it was when the window moves, so closing and reopening it places
    /// it back under the text box.
    /// </summary>
    private void WindowLocationChanged( object sender, EventArgs e )
    {
      if ( _messageWrongName.IsOpen )
      {
        _messageWrongName.IsOpen = false;
        _messageWrongName.IsOpen = true;
      }
    }

    /// <summary>
    /// The name is already trimmed by ItemName, so a name of only spaces counts as empty. A null
    /// sender turns this into a plain check that shows no tooltip.
    /// </summary>
    public static bool CheckNameEmpty( RenameDlg sender, string name )
    {
      bool flag;

      if ( name.Length  <= 0 )
      {
        if ( sender != null )
        {
          sender.ShowNameProblemTooltip( Localizable.ErrEmptyName );
        }

        flag = false;
      }
      else
      {
        flag = true;
      }

      return flag;
    }

    private void NameTextBox_TextChanged( object sender, Controls.TextChangedEventArgs e )
    {
      CheckNameOk();
    }

    /// <summary>
    /// Places the dialog's top-left corner at the screen point under the centre of sender and makes
    /// that element's window its owner. A null sender skips both steps. If the user cancels, the
    /// original name is returned unchanged.
    /// </summary>
    public static string ShowRenameDlg( object sender, string name, CheckNameDelegate check )
    {
      RenameDlg dlg = new RenameDlg();

      dlg.CheckName = check;
      dlg.ItemName = name;

      FrameworkElement elem = (FrameworkElement)sender;

      System.Windows.Point pos;

      if ( elem != null )
      {
        pos = elem.PointToScreen( new System.Windows.Point( elem.ActualWidth / 2, elem.ActualHeight / 2 ) );

        dlg.WindowStartupLocation = WindowStartupLocation.Manual;
        dlg.Left = pos.X;
        dlg.Top = pos.Y;
      }

      dlg.Owner = ( elem != null ) ? Window.GetWindow( elem ) : null;

      if ( ( dlg.ShowDialog() == true ) && dlg.DialogResult == true )
      {
        return dlg.ItemName;
      }
      else
      {
        return name;
      }
    }

    /// <summary>
    /// Shows the dialog through parent.ShowChildDialog, which must return true for the new name to
    /// be used.
    /// </summary>
    public static string ShowRenameDlg( string name, CheckNameDelegate check, IMainWindow parent )
    {
      RenameDlg dlg = new RenameDlg();

      dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
      dlg.CheckName = check;  
      dlg.ItemName = name;

      if ( ( parent.ShowChildDialog( dlg ) == true ) && dlg.DialogResult == true )
      {
        return dlg.ItemName;
      }
      else
      {
        return name;
      }
    }

    /// <summary>
    /// Writes name back only on confirmation and returns whether it did so, so callers can tell a
    /// confirmed but unchanged name from a cancel.
    /// </summary>
    public static bool ShowRenameDlg( ref string name, CheckNameDelegate check, IMainWindow parent, string title )
    {
      RenameDlg dlg = new RenameDlg();

      dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
      dlg.CheckName = check;
      dlg.ItemName = name;
      dlg.Title = title;

      if ( ( parent.ShowChildDialog( dlg ) == true ) && dlg.DialogResult == true )
      {
        name = dlg.ItemName;
        
        return true;
      }
      else
      {
        return false;
      }
    }
  }
}
