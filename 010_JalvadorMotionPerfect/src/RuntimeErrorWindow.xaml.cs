/*
 * Lists runtime errors reported per program and process, in a window that hides instead of
 * closing. AddError replaces earlier matching entries and can pop the window up when the program's
 * editor is not the active document. RemoveError drops matching entries and hides the window once
 * the list is empty. Double-click or Go To opens the program's editor and marks the error there.
 * The window also hides when the controller's connection state drops below Connected.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Jalvador.MotionPerfect.Editor;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public partial class RuntimeErrorWindow : Window
    {
        /// <summary>
        /// Adds the program name and process number to a program error; RemoveError matches entries
        /// on these two values.
        /// </summary>
        class ErrorDescr : ProgramError
        {
            public ErrorDescr(string program, int process, int line, int errorNumber, string error)                
                : base(line, error, errorNumber)
            {
                ProgramName = program;
                Process = process;
            } 
            
            public string ProgramName { get; set; }
            public int Process { get; set; }
        }

        private MainWindow _mainWindow;
        private ObservableCollection<ErrorDescr> _errors = new ObservableCollection<ErrorDescr>();

        public RuntimeErrorWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            Loaded += (s, a) => this.HideMinimizeAndMaximizeButtons();
            Closing += (s, a) =>
            {
                // Cancelling the close keeps this instance alive, so later errors can show the
                // same window again.
                a.Cancel = true;
                Hide();
            };

            Owner = mainWindow;

            InitializeComponent();
            __ErrorList.ItemsSource = _errors;
            
            var ctrl = this._mainWindow.Controller;
            ctrl.ConnectionStateChanged += (c, e) =>
            {
                // Connection states are compared as ordered values, so any state below Connected
                // hides a loaded window.
                if (IsLoaded && e.NewState < ConnectionState.Connected)
                    this.Hide();
            };
        }

        public void AddError(string program, int process, int line, int errorNumber, string error, bool showWindowIfNotCurrentEditor)
        {
            // Removing first means that, for a process number of zero or more, at most one entry
            // per process remains after the add.
            RemoveError(program, process);

            var err = new ErrorDescr(program, process, line, errorNumber, error);
            _errors.Add(err);

            if (showWindowIfNotCurrentEditor)
                ShowIfNotCurrentEditor(err);
        }
    
        public void RemoveError(string program, int process)
        {
            int i = 0;
            while (i < _errors.Count)
            {
                var err = _errors[i];
                // With process 2, any entry with process 2 is removed, whatever its program. With
                // process -1, every entry whose program name matches case-insensitively is
                // removed. After each RemoveAt, i stays the same because the next item shifts into
                // slot i.
                if (process >= 0 && process == err.Process)
                {
                    _errors.RemoveAt(i);
                }
                else
                {
                    if (string.Compare(err.ProgramName, program, true) == 0)
                    {
                        if (process < 0 || process == err.Process)
                        {
                            _errors.RemoveAt(i);
                            continue;
                        }
                    }

                    ++i;
                }
            }

            // No more errors
            if (_errors.Count == 0 && IsLoaded)
                Hide();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void ButtonGoTo_Click(object sender, RoutedEventArgs e)
        {
            var item = __ErrorList.SelectedItem as ErrorDescr;
            if (item != null)
                OpenEditorForItem(item);
        }

        private void OnItemDoubleClick(object sender, RoutedEventArgs e)
        {
            var fw = sender as FrameworkElement;
            if (fw != null)
            {
                var item = fw.DataContext as ErrorDescr;
                if (item != null)
                    OpenEditorForItem(item);
            }
        }

        private void OpenEditorForItem(ErrorDescr item)
        {
            var ctrl = _mainWindow.Controller;

            // The editor opens only when the controller knows a remote state for this program name
            // and the project holds a Program with that name.
            var state = ctrl.FindRemoteStateByName(item.ProgramName);
            if (state != null)
            {
                var prg = _mainWindow.Project.FindItemByName<Program>(item.ProgramName);
                if (prg != null)
                {
                    Action _goto = null;
                    var ed = _mainWindow.OpenProgramEditor(prg) as ProgramEditorControl;
                    // When the result is not a ProgramEditorControl, the content of the already
                    // opened document for the program is used instead.
                    if (ed == null)
                    {
                        // The editor was already open
                        var dc = _mainWindow.HasOpenedDocumentFor(prg);
                        if (dc != null)
                            ed = dc.Content as ProgramEditorControl;
                    }

                    if (ed != null)
                    {
                        // The error marker is queued at ContextIdle priority, so it runs after
                        // higher-priority dispatcher work such as layout and rendering of a newly
                        // opened editor.
                        ed.Dispatcher.BeginInvoke(_goto ?? (_goto = () =>
                        {
                            ed.__Editor.SetRuntimeError(item);
                        }),
                        System.Windows.Threading.DispatcherPriority.ContextIdle);
                    }

                }
            }
        }

        public System.Windows.Media.Brush ItemBackgroundBrush
        {
            // Uses the editor's runtime-error line brush, so list rows match the highlighted lines
            // in the editor.
            get { return Editor.LineBackgroundDecorator.BrushLineRuntimeError.BackgroundBrush(); }
        }

        private void ShowIfNotCurrentEditor(ErrorDescr err)
        {
            var ctrl = _mainWindow.Controller;

            var state = ctrl.FindRemoteStateByName(err.ProgramName);
            if (state != null)
            {
                var prg = _mainWindow.Project.FindItemByName<Program>(err.ProgramName);
                var cnt = _mainWindow.HasOpenedDocumentFor(prg);
                // The window pops up only when the program has no open document or its document is
                // not the active one, so an error in the editor being viewed does not raise it.
                if (cnt == null || !cnt.IsActiveContent)
                {
                    _mainWindow.ShowChildWindow(this);
                }

            }
        }
    }
}
