/*
 * Shows a task dialog that lists the encryption tasks and runs the one the user clicks, repeating
 * until the user cancels or a task finishes in a way that ends the session. Each pass builds a new
 * TaskDialog with a new ProjectEncryptorMain as its content. A click on a task stores it in
 * SelectedTask and sets the dialog's result to true. After Show returns, the loop runs that task
 * against the context. The optional Loaded handler is attached for each pass and detached in the
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Sid.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
  /// <summary>
  /// Interaction logic for ProjectEncryptorMain.xaml
  /// </summary>
  public partial class ProjectEncryptorMain : UserControl
  {
    #region Variables

    private readonly TaskDialogWindow _parent;

    #endregion Variables

    #region Properties

    IEncryptionTask SelectedTask { get; set; }

    #endregion Properties

    #region Interface

    /// <summary>
    /// The loop ends when the dialog is not confirmed, or when a task's Run returns true and its
    /// CanStartActions is true. A null task, a failed run, or a successful run without
    /// CanStartActions shows the list again. Exceptions leave the loop after the finally block
    /// runs.
    /// </summary>
    public static void ShowDialog(IEnumerable<IEncryptionTask> tasks, IEncryptionContext context, RoutedEventHandler loaded, bool runningStandalone)
    {
      bool quit = false;
      while (!quit)
      {
        TaskDialog dlg = null;
        try
        {
          WindowInteropHelper wih = new WindowInteropHelper(context.MainWindow.Window);

          dlg = new TaskDialog();
          if (loaded != null)
            dlg.TaskDialogWindow.Loaded += loaded;

          dlg.TaskDialogWindow.IsCloseButtonEnabled = true;
          dlg.Header = LocalResources.StringTable.StrManageEncryptionTasks;
          MPMessageBox.SetOutlook(dlg, MPMessageBox.Outlook.Information);
          dlg.Detail = null;
          // The main window's handle makes that window the dialog's parent.
          dlg.ParentWindowHandle = wih.Handle;
          dlg.TaskDialogButton = TaskDialogButton.Cancel;
          dlg.DefaultResult = TaskDialogResult.Cancel;

          ProjectEncryptorMain pem = new ProjectEncryptorMain(dlg.TaskDialogWindow, tasks);
          pem.DataContext = context;
          dlg.Content = pem;

          if (runningStandalone)
          {
            dlg.TaskDialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            dlg.TaskDialogWindow.Icon = new BitmapImage(new Uri("pack://application:,,,/MotionPerfectV3;component/Images/ProjectEncryptor.png", System.UriKind.RelativeOrAbsolute));
            dlg.TaskDialogWindow.Title = LocalResources.StringTable.TitleProjectEncryptor;
            dlg.TaskDialogWindow.ShowInTaskbar = true;
          }

          dlg.Show();
          // Closing or cancelling leaves DialogResult not true, which ends the whole loop.
          if (dlg.TaskDialogWindow.DialogResult != true)
            break;

          //  OK Clicked, run the selected task.
          IEncryptionTask task = pem.SelectedTask;
          if (task != null)
          {
            if (task.Run(context))
            {
              if (task.CanStartActions)
                break;
            }
          }
        }
        finally
        {
          // The handler is removed from this pass's window so it is not left attached when the
          // next pass builds a new dialog.
          if ((dlg != null) && (loaded != null))
            dlg.TaskDialogWindow.Loaded -= new RoutedEventHandler(loaded);
        }
      }

    }

    #endregion Interface

    #region Constructors

    /// <summary>
    /// The parent window is kept so a task click can confirm it.
    /// </summary>
    private ProjectEncryptorMain(TaskDialogWindow parent, IEnumerable<IEncryptionTask> tasks)
    {
      _parent = parent;
      InitializeComponent();
    
      _tasks.ItemsSource = tasks;
    }

    public ProjectEncryptorMain()
    {
      InitializeComponent();
    }

    #endregion Constructors

    #region Callbacks

    /// <summary>
    /// The clicked element's DataContext supplies the task. Setting the parent's DialogResult to
    /// true lets ShowDialog go on to run that task.
    /// </summary>
    private void OnTaskDialogCommandButtonClick(object sender, RoutedEventArgs e)
    {
      FrameworkElement fe = sender as FrameworkElement;

      if (fe != null)
      {
        SelectedTask = fe.DataContext as IEncryptionTask;
        _parent.DialogResult = true;
      }
    }

    private void OnMoreInfoHyperlinkClick(object sender, RoutedEventArgs e)
    {
      IEncryptionContext ec = this.DataContext as IEncryptionContext;
      if (ec != null)
        ec.LaunchHelp("Project_Encryption");
    }

    #endregion Callbacks
  }
}
