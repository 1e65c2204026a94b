/*
 * Hosts a dockable panel that lists build results. UpdateUI lets a parser fill BuildEntries, then
 * ShowHideRows copies into FilteredEntries only the entries whose type's toggle button is checked.
 * Both steps raise PropertyChanged so bindings refresh. Routed commands give F1 help, copy every
 * entry to the clipboard and clear the list. A double-click on a row passes its entry to
 * IECNavigator.NavigateToCode. The panel is wrapped in MyTool and created through a static tool
 * factory.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Input;
using System.Windows.Controls;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>UI control which show persistent error list with builsing the solution in IEC editor.</summary>
    public partial class IECErrorListToolControl : UserControl, IToolControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Tool wrapper that ties this control to the shared static factory. The hibernate and
        /// wake-up overrides only call the base behaviour.
        /// </summary>
        private class MyTool : Tool<IECErrorListToolControl>
        {
            internal MyTool(IECErrorListToolControl control)
                : base(control, _factory)
            {
            }

            protected override void OnHibernate()
            {
                base.OnHibernate();
            }

            protected override void OnWakeUp()
            {
                base.OnWakeUp();
            }
        }

        #region  Help command
        /// <summary>
        /// Must stay above Cmd_Help. Static fields initialize in text order, and Cmd_Help puts this
        /// gesture into its gesture collection.
        /// </summary>
        static KeyGesture Cmd_Help_KeyGesture = new KeyGesture(Key.F1);
        /// <summary>Help message.</summary>
        public static readonly RoutedUICommand Cmd_Help = new RoutedUICommand(Localizable.Cmd_IECHelp,
            "Cmd_IECHelp", typeof(IECErrorListToolControl), new InputGestureCollection { Cmd_Help_KeyGesture });
        CommandBinding Cmd_Help_Binding;
        /// <summary>Opens the help window for subject from the table.</summary>
        void AddHelpCommandBinding()
        {
            // The binding is created once and added only if absent, so repeated calls do not stack
            // duplicate handlers.
            if (Cmd_Help_Binding == null)
            {
                Cmd_Help_Binding = new CommandBinding(Cmd_Help, Cmd_Help_Execute);
            }
            if (!CommandBindings.Contains(Cmd_Help_Binding))
            {
                CommandBindings.Add(Cmd_Help_Binding);
            }
        }
        void Cmd_Help_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Marking the event handled keeps outer bindings from also reacting. The topic passed
            // to the help is fixed and does not depend on the selected row.
            e.Handled = true;
            IECResourceDictionary.IECHelp.LaunchGeneralHelp("Compiling");
        }
        #endregion

        #region  Copy command
        /// <summary>Copies all rows to the clipboard.</summary>
        public static RoutedCommand Cmd_CopyToClipboard = new RoutedCommand("Cmd_CopyToClipboard", typeof(IECErrorListToolControl));
        void Cmd_CopyToClipboard_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Copy and Clear are enabled only while the full list has entries, even if the
            // filtered view is empty.
            e.CanExecute = this.BuildEntries.Count > 0;
        }
        void Cmd_CopyToClipboard_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Errors inside the block go to the main window's handler. Each entry's text is
            // followed by CRLF, so entries A and B give "A\r\nB\r\n". The text is empty only when
            // there are no entries.
            Tool.MainWindow.RunTryCatchBlock(() =>
            {
                StringBuilder sb = new StringBuilder();
                foreach (var row in this.BuildEntries)
                {
                    sb.Append(row.EntryInfo);
                    sb.Append("\r\n");
                }
                var str = sb.ToString();

                if (!string.IsNullOrEmpty(str))
                {
                    System.Windows.Clipboard.SetText(str);
                }
            });
        }
        #endregion

        #region  Clear command
        /// <summary>Clears error list.</summary>
        public static RoutedCommand Cmd_Clear = new RoutedCommand("Cmd_Clear", typeof(IECErrorListToolControl));
        void Cmd_Clear_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.BuildEntries.Count > 0;
        }
        void Cmd_Clear_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Tool.MainWindow.RunTryCatchBlock(() =>
            {
                // The filtered view is rebuilt after clearing. Without that, the grid would keep
                // showing the removed rows.
                this.BuildEntries.Clear();
                this.ShowHideRows();

                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("BuildEntries"));
            });
        }
        #endregion

        /// <summary>
        /// Must stay above _factory, because static fields initialize in text order and the factory
        /// takes this position.
        /// </summary>
        static ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.Left);
        static ToolFactory<IECErrorListToolControl> _factory = new ToolFactory<IECErrorListToolControl>(_defaultPosition);
        /// <summary>Tool factory of the UI control.</summary>
        public static ToolFactory Factory { get { return _factory; } }

        /// <summary>Collection of all build entries.</summary>
        ObservableCollection<IECBuildEntry> _buildEntries = new ObservableCollection<IECBuildEntry>();
        /// <summary>Collection of all build entries.</summary>
        public ObservableCollection<IECBuildEntry> BuildEntries { get { return _buildEntries; } }

        /// <summary>Collection of filtered entries.</summary>
        ObservableCollection<IECBuildEntry> _filteredEntries = new ObservableCollection<IECBuildEntry>();
        /// <summary>Collection of filterd entries.</summary>
        public ObservableCollection<IECBuildEntry> FilteredEntries { get { return _filteredEntries; } }

        /// <summary>Default. Initialize title.</summary>
        public IECErrorListToolControl()
        {
            // _tool must exist before Tool.Title is set, since Tool returns this field.
            // InitializeComponent creates the toggle buttons that ShowHideRows reads.
            _tool = new MyTool(this);
            Tool.Title = Localizable.TitleBuildResult;
            InitializeComponent();
            AddHelpCommandBinding();
        }

        MyTool _tool;

        /// <summary>Reference to the tool.</summary>
        public ITool Tool { get { return _tool; } }

        /// <summary>This tool has no specific element required to be focused when activated.</summary>
        public System.Windows.IInputElement DefaultFocusedElement { get { return null; } }

        /// <summary>Event for <see cref="INotifyPropertyChanged"/> interface.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Update UI with new entries.</summary>
        /// <param name="parser">Output of the <see cref="IECBuildOutputParser"/>.</param>
        public void UpdateUI(IECBuildOutputParser parser)
        {
            // The parser writes into the existing collection, so bindings to BuildEntries keep the
            // same instance.
            parser.FillEntries(BuildEntries);
            this.ShowHideRows();

            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("BuildEntries"));
        }

        /// <summary>Show/Hide rows.</summary>
        void ShowHideRows()
        {
            // The view is rebuilt from scratch. An entry is copied in when its type's button is
            // checked, and an unchecked or null button hides that type. For example, with Errors
            // checked and Warnings unchecked, 3 errors and 2 warnings give 3 rows.
            FilteredEntries.Clear();

            foreach (var row in this.BuildEntries)
            {
                if (row.EntryType == IECBuildEntryType.Error && __btnErrors.IsChecked.GetValueOrDefault(false) == true)
                    FilteredEntries.Add(row);

                if (row.EntryType == IECBuildEntryType.Warning && __btnWarnings.IsChecked.GetValueOrDefault(false) == true)
                    FilteredEntries.Add(row);

                if (row.EntryType == IECBuildEntryType.Message && __btnMessages.IsChecked.GetValueOrDefault(false) == true)
                    FilteredEntries.Add(row);
            }

            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("FilteredEntries"));
        }

        private void __listEntries_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The hit element's DataContext is the row's entry. Clicks outside a row yield no
                // entry and are ignored.
                if (e.OriginalSource is System.Windows.FrameworkElement)
                {
                    var entry = ((System.Windows.FrameworkElement)e.OriginalSource).DataContext as IECBuildEntry;
                    if (entry != null)
                    {
                        Singleton<IECNavigator>.Instance.NavigateToCode(entry);
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Navigation failures are shown in a message box and do not escape the event
                // handler.
                MPMessageBox.Show(MPMessageBox.Outlook.Error, Tool.MainWindow.Window, Localizable.TitleError, ex.Message);
            }
        }

        /// <summary>
        /// The three filter buttons share this handler, so any toggle re-runs the filter.
        /// </summary>
        void __btn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowHideRows();
        }
    }
}
