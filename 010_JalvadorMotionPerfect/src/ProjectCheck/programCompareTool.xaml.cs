/*
 * A dialog for choosing an external compare program and its command line. Exe and Arguments raise
 * change notifications only when their value actually changes, and the window is its own
 * DataContext. Aliases picked from the list, by button or double-click, are appended to Arguments,
 * and the browse button fills Exe from a file dialog.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.ProjectCheck
{
    /// <summary>
    /// Interaction logic for programCompareTool.xaml
    /// </summary>
    public partial class ProgramCompareTool : Window, INotifyPropertyChanged
    {
        public string Exe
        {
            get { return _exe; }
            set
            {
                if (value != _exe)
                {
                    _exe = value;
                    NotifyPropertyChanged("Exe");
                }
            }
        }

        public string Arguments
        {
            get { return _arguments; }
            set
            {
                if (value != _arguments)
                {
                    _arguments = value;
                    NotifyPropertyChanged("Arguments");
                }
            }
        }
        private string _exe;
        private string _arguments;

        public ProgramCompareTool()
        {
            DataContext = this;
            InitializeComponent();
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        private void Button_OkClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true reports acceptance to the code that opened this window
            // with ShowDialog.
            DialogResult = true;
            Close();
        }

        private void Button_InsertClick(object sender, RoutedEventArgs e)
        {
            InsertCurrentItem();
        }

        private void lstAliases_DoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            InsertCurrentItem();
        }

        /// <summary>
        /// Appends the selected alias to Arguments. When Arguments ends in a quote and holds an
        /// even number of quotes, that quote closes a string, so a space goes in first. For
        /// example, "a b" gets a space, while a b" with a single quote leaves the alias right after
        /// the open quote.
        /// </summary>
        private void InsertCurrentItem()
        {
            CommandLineParamAlias alias = __Aliases.SelectedItem as CommandLineParamAlias;

            if (alias != null)
            {
                if (Arguments.EndsWith("\""))
                {
                    int count = 0;
                    int pos = 0;
                    while ((pos = Arguments.IndexOf('"', pos)) >= 0)
                    {
                        ++count;
                        ++pos;
                    }
                    if ((count & 1) == 0)
                    {
                        Arguments += ' ';
                    }
                }
                Arguments += alias.Alias;
            }
        }

        private void lstAliases_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            this.HideMinimizeAndMaximizeButtons();
        }

        private void btnBrowseExe_Click(object sender, RoutedEventArgs e)
        {
            FileOpenDialog dlg = new FileOpenDialog("exe");
            dlg.Filter = LocalResources.StringTable.FilterExecutableFiles;
            dlg.Title = LocalResources.StringTable.StrSelectExecutableFile;
            // Exe changes only when the dialog returns true; cancelling keeps the old path.
            if (dlg.ShowDialog(this) == true)
            {
                Exe = dlg.FileName;
            }
        }
    }

    public class CommandLineParamAlias
    {
        /// <summary>
        /// The text InsertCurrentItem appends to Arguments.
        /// </summary>
        public string Alias { get; set; }
        public string Description { get; set; }
    }
}
