/*
 * Dialog content that asks what to do with an existing folder. Action stays null until one of the
 * two choice buttons records a FolderCleanupMode and sets the parent window's DialogResult to
 * true. The show-content button only opens the folder path and leaves the dialog as it is.
 */
using System;
using System.Windows.Controls;
using Sid.Windows.Controls;

namespace Jalvador.SharedLibrary.UI
{
    /// <summary>
    /// Interaction logic for ActionOverwriteProjectFolder.xaml
    /// </summary>
    public partial class ActionOverwriteProjectFolder : UserControl
    {
        public FolderCleanupMode? Action { get; private set; }

        public ActionOverwriteProjectFolder(TaskDialogWindow parentWindow, string folderPath)
        {
            // Pointing DataContext at the control lets its markup bind to its own properties.
            this.DataContext = this;
            Action = null;

            InitializeComponent();

            // The displayed path is shortened again on every size change to fit the current width
            // minus 2.
            __FolderName.SizeChanged += delegate(Object s, System.Windows.SizeChangedEventArgs e)
            {
                __FolderName.Text = ShortenPath.DoIt(folderPath, __FolderName, __FolderName.ActualWidth - 2);
            };

            __btnCleanUp.Click += delegate(Object o, System.Windows.RoutedEventArgs e)
            {
                Action = FolderCleanupMode.DeleteAllFiles;
                parentWindow.DialogResult = true;
            };
            __btnOverwrite.Click += delegate(Object o, System.Windows.RoutedEventArgs e)
            {
                Action = FolderCleanupMode.DeleteProjectFiles;
                parentWindow.DialogResult = true;
            };
            __btnShowContent.Click += delegate(Object o, System.Windows.RoutedEventArgs e)
            {
                // Process.Start opens the path with the shell's default handler for it.
                System.Diagnostics.Process.Start(folderPath);
            };

        }
    }
}
