/*
 * Shows a live table of the processes running on a motion controller and keeps it in step with
 * what the controller reports. MyTool polls the controller through the shared async helper,
 * matches each reported entry to an existing ProcessItem row, updates it, and then adds and
 * removes rows on the control's dispatcher. An UpdateScheme chosen by the update speed sets the
 * polling period and decides which ProgramLineMonitor each row uses to smooth the reported program
 * line before display. The speed comes from a routed command, which may first ask for
 * confirmation, and is saved to application settings. Settings changes raised elsewhere flow back
 * into the tool while it is awake.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using ProcessEntry = Jalvador.CommunicationsLibrary.PROCESS.ProcessEntry;
using ProgramType_t = Jalvador.CommunicationsLibrary.ProgramType_t;
using ProgramType = Jalvador.CommunicationsLibrary.ProgramType_t;
using Sid.Windows.Controls;


namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ControllerProcessesControl.xaml
    /// </summary>
    public partial class ControllerProcessesControl : UserControl, Jalvador.SharedLibrary.IToolControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Strategy object tying an update speed to its polling period and to the kind of
        /// ProgramLineMonitor given to each row. MyTool holds exactly one and replaces it whenever
        /// the speed changes.
        /// </summary>
        public abstract class UpdateScheme
        {
            public abstract UpdateSpeed UpdateSpeed { get; }
            public abstract Int64 PeriodicUpdateRateMS { get; }
            public abstract void InitProcess(ProcessItem pi);

            /// <summary>
            /// Applies one fresh controller entry to a row. A row that has no monitor yet gets one
            /// here, so UpdateLine below always has a target. Time and CPU values are copied only
            /// when the controller was queried for extended info; otherwise they keep their earlier
            /// values. The display-line notification is raised on every call, because the monitor's
            /// text can change even when no property of the row changed.
            /// </summary>
            public void UpdateProcess(ProcessItem pi, ProcessEntry process, bool extendedInfo)
            {
                pi.ProcessStatus = process.processStatus;
                var plm = pi.ProgramLineMonitor;
                if (plm == null)
                {
                    InitProcess(pi);
                    plm = pi.ProgramLineMonitor;
                }
                plm.UpdateLine(process.programLineNumber, process.processStatus);


                if (extendedInfo)
                {
                    pi.ProcessTime = process.processTime;
                    pi.CPUPercentage = process.processPercent;
                }
                pi.RaiseProgramLineChangedEvent();
            }

            /// <summary>
            /// Returns null for any value outside the two enum members. Callers use the result
            /// without checking it, so a new UpdateSpeed member also needs a case here.
            /// </summary>
            public static UpdateScheme CreateScheme(UpdateSpeed speed)
            {
                switch (speed)
                {
                    case UpdateSpeed.Normal:
                        return new UpdateSchemeNormal();
                    case UpdateSpeed.High:
                        return new UpdateSchemeHigh();
                    default:
                        break;
                }

                return null;
            }
        }

        class UpdateSchemeNormal : UpdateScheme
        {
            public override UpdateSpeed UpdateSpeed
            {
                get { return UpdateSpeed.Normal; }
            }

            public override Int64 PeriodicUpdateRateMS
            {
                get { return 500; }
            }

            public override void InitProcess(ProcessItem pi)
            {
                // Starting at line -1 makes the row show its N/A text until the controller reports
                // a real line.
                pi.ProgramLineMonitor = new ProgramLineMonitorBasic(-1, pi.ProcessStatus, ProgramLineMonitor.GetNAStringForProcess(pi));
            }
        }

        class UpdateSchemeHigh : UpdateScheme
        {
            public override UpdateSpeed UpdateSpeed
            {
                get { return UpdateSpeed.High; }
            }

            public override Int64 PeriodicUpdateRateMS
            {
                get { return 100; }
            }

            public override void InitProcess(ProcessItem pi)
            {
                // The history monitor needs several polls before it shows a line, which the faster
                // 100 ms period makes up for.
                pi.ProgramLineMonitor = new ProgramLineMonitorWithHistory(pi.ProcessStatus, ProgramLineMonitor.GetNAStringForProcess(pi));
            }
        }

        public abstract class ProgramLineMonitor
        {
            protected ProgramLineMonitor(string _NA_string)
            {
                NA_string = _NA_string;
            }

            public abstract void UpdateLine(int line, ProcessEntry.ProcessStatus status);
            public abstract string ProgramLineNumberToDisplay { get; }

            public string NA_string { get; private set; }

            /// <summary>
            /// System process rows show an empty cell when no line is known, and all other rows
            /// show "-".
            /// </summary>
            public static string GetNAStringForProcess(ProcessItem pi)
            {
                return pi.IsSystemProcess ? String.Empty : "-";
            }
        }

        class ProgramLineMonitorBasic : ProgramLineMonitor
        {
            /// <summary>
            /// _countSameValue counts how many consecutive updates reported the current line. It is
            /// what lets IsProgramLineInvalid hold back a line while paused.
            /// </summary>
            private int _programLineNumber = -1, _countSameValue = 1;
            private ProcessEntry.ProcessStatus _status;

            #region ctor

            public ProgramLineMonitorBasic(int programLineNumber, ProcessEntry.ProcessStatus status, string _NA_String) :
                base(_NA_String)
            {
                _programLineNumber = programLineNumber;
                _status = status;
            }

            #endregion

            #region update

            /// <summary>
            /// Example: status PAUSED, line goes 7 then 12. The first 12 resets the count to 1, so
            /// N/A is shown. If the next poll reports 12 again, the count becomes 2 and "12" is
            /// shown. While not paused, a changed line is shown at once.
            /// </summary>
            public override void UpdateLine(int line, ProcessEntry.ProcessStatus status)
            {
                _status = status;
                if (line != _programLineNumber)
                {
                    _countSameValue = 1;
                    _programLineNumber = line;
                }
                else
                {
                    ++_countSameValue;
                }
            }

            #endregion

            #region implement ProgramLineMonitor

            public override string ProgramLineNumberToDisplay
            {
                get { return IsProgramLineInvalid() ? NA_string : _programLineNumber.ToString(); }
            }

            #endregion

            #region internal helpers

            bool IsProgramLineInvalid()
            {
                // -1 means the controller reported no line. While the status is PAUSED, a line is
                // shown only once the same value has been reported at least twice in a row.
                // _countSameValue starts at 1 and is reset to 1 on every change.
                return (_programLineNumber == -1 ||
                        ((_status == ProcessEntry.ProcessStatus.PAUSED) && _countSameValue < 2));
            }

            #endregion
        }

        /// <summary>
        /// Shows a line only when it dominates the last BUFFER_SIZE reported values, which filters
        /// out lines that flicker between polls. The display text is recomputed on every update
        /// rather than in the getter.
        /// </summary>
        class ProgramLineMonitorWithHistory : ProgramLineMonitor
        {
            const int BUFFER_SIZE = 5;
            /// <summary>
            /// Marks an empty tally slot. It must differ from -1, the "no line" value, so that -1
            /// readings can be counted in a slot without being mistaken for a free one.
            /// </summary>
            const int UNSET_VALUE = -2;
            /// <summary>
            /// Lines below this value, such as -1, can be counted but are never chosen for display.
            /// </summary>
            const int VALID_LINE = 0;
            
            const int LINE_INDEX = 0;
            const int FREQ_INDEX = 1;

            private Jalvador.SharedLibrary.CircularBufferT<int> _lineHistory = new Jalvador.SharedLibrary.CircularBufferT<int>(BUFFER_SIZE, -1);
            /// <summary>
            /// Scratch tally rebuilt on each update. Each inner array holds a line value at
            /// LINE_INDEX and its count at FREQ_INDEX.
            /// </summary>
            private int[][] _lineFrequencies = new int[BUFFER_SIZE][];
            private ProcessEntry.ProcessStatus _status;
            private string _lineToDisplay = String.Empty;

            #region ctor
            public ProgramLineMonitorWithHistory(ProcessEntry.ProcessStatus status, string _NA_string)
                : base(_NA_string)
            {
                _lineToDisplay = NA_string;
                _status = status;
                for (int i = 0; i < BUFFER_SIZE; ++i)
                    _lineFrequencies[i] = new int[2];  // 0:line  1:counter
            }

            #endregion

            #region update
            /// <summary>
            /// The history is advanced before the tally is taken, so the newest reading counts
            /// toward the result.
            /// </summary>
            public override void UpdateLine(int line, ProcessEntry.ProcessStatus status)
            {
                _lineHistory.Next(line);
                _status = status;
                _lineToDisplay = CheckFrequencies();
            }

            #endregion

            #region implement ProgramLineMonitor

            public override string ProgramLineNumberToDisplay
            {
                get { return _lineToDisplay; }
            }

            #endregion

            #region internal helpers

            /// <summary>
            /// Clears the tally, lets the history feed each stored value into CheckHistory, and
            /// then returns the first valid line seen more than twice. Example: history 4,4,7,4,-1
            /// gives slots (4,3),(7,1),(-1,1), so "4" is shown. History 4,7,4,7,-1 leaves no count
            /// above 2, so N/A is shown. With five values at most one line can reach three, so the
            /// break never hides a second candidate.
            /// </summary>
            string CheckFrequencies()
            {
                for (int i = 0; i < BUFFER_SIZE; ++i)
                {
                    _lineFrequencies[i][LINE_INDEX] = UNSET_VALUE;
                    _lineFrequencies[i][FREQ_INDEX] = 0;
                }
                _lineHistory.Peek(CheckHistory);
                string result = NA_string;
                for (int i = 0; i < BUFFER_SIZE; ++i)
                {
                    if (_lineFrequencies[i][LINE_INDEX] >= VALID_LINE && _lineFrequencies[i][FREQ_INDEX] > 2)
                    {
                        result = _lineFrequencies[i][LINE_INDEX].ToString();
                        break;
                    }
                }
                return result;
            }

            /// <summary>
            /// Slots are filled front to back, so the free slots always sit after all used ones.
            /// That makes it safe to stop at the first free slot: no later slot can already hold
            /// the value. A value that finds neither a match nor a free slot is not counted.
            /// </summary>
            void CheckHistory(int value)
            {
                for (int i = 0; i < BUFFER_SIZE; ++i)
                {
                    if (_lineFrequencies[i][LINE_INDEX] == value)
                    {
                        ++_lineFrequencies[i][FREQ_INDEX];
                        break;
                    }
                    else if (_lineFrequencies[i][LINE_INDEX] == UNSET_VALUE)
                    {
                        _lineFrequencies[i][LINE_INDEX] = value;
                        _lineFrequencies[i][FREQ_INDEX] = 1;
                        break;
                    }
                }
            }

            #endregion
        }
        
        public enum UpdateSpeed
        {
            High, // = 0.1 seconds = 10 times per second
            Normal // = 0.5 seconds = 2 times per second
        };

        /// <summary>
        /// One bindable grid row. Each setter raises its notification only when the value actually
        /// changes, which keeps redundant grid refreshes down on every poll.
        /// </summary>
        public class ProcessItem : SharedLibrary.NotifyPropertyChangedBase
        {
            public int ProcessNumber { get; private set; }
            public string ProgramName { get; private set; }
            public ProgramType ProgramType { get; private set; }
            public ProcessEntry.ProcessType ProcessType { get; private set; }
            private ProcessEntry.ProcessStatus _processStatus;

            public ProcessEntry.ProcessStatus ProcessStatus
            {
                get { return _processStatus; }
                set
                {
                    if (value != _processStatus)
                    {
                        _processStatus = value;
                        NotifyPropertyChanged("ProcessStatus");
                    }
                }
            }

            private ProgramLineMonitor _programLineMonitor;

            /// <summary>
            /// The monitor is swapped when the update speed changes or the tool wakes up. Raising
            /// the display-line notification here makes the grid pick up the new monitor's text at
            /// once.
            /// </summary>
            public ProgramLineMonitor ProgramLineMonitor
            {
                get { return _programLineMonitor; }
                set
                {
                    if (!ReferenceEquals(_programLineMonitor, value))
                    {
                        _programLineMonitor = value;
                        NotifyPropertyChanged("ProgramLineMonitor");
                        RaiseProgramLineChangedEvent();
                    }
                }
            }

            public void RaiseProgramLineChangedEvent()
            {
                NotifyPropertyChanged("ProgramLineNumberToDisplay");
            }

            /// <summary>
            /// Returns an empty string until a monitor is assigned, which happens in AddProcess or
            /// on the first UpdateProcess.
            /// </summary>
            public string ProgramLineNumberToDisplay
            {
                get { return ProgramLineMonitor == null ? String.Empty : ProgramLineMonitor.ProgramLineNumberToDisplay; }
            }

            private TimeSpan _processTime;

            public TimeSpan ProcessTime
            {
                get { return _processTime; }
                set
                {
                    if (_processTime != value)
                    {
                        _processTime = value;
                        NotifyPropertyChanged("ProcessTime");
                    }
                }
            }

            public bool IsSystemProcess
            {
                get { return IsSystemProcessType(ProcessType); }
            }

            public static bool IsSystemProcessType(ProcessEntry.ProcessType procType)
            {
                return (procType == ProcessEntry.ProcessType.PROCESS_SYS);
            }

            
            private float _cpuPercentage;

            public float CPUPercentage
            {
                get { return _cpuPercentage; }
                set
                {
                    if (_cpuPercentage != value)
                    {
                        _cpuPercentage = value;
                        NotifyPropertyChanged("CPUPercentage");
                    }
                }
            }

            /// <summary>
            /// Leaves ProgramLineMonitor unset. AddProcess installs one through the current scheme
            /// before the row enters the collection.
            /// </summary>
            public ProcessItem(ProcessEntry process, ProgramType_t programType)
            {
                ProcessNumber = process.processNumber;
                ProcessType = process.processType;
                ProgramName = process.programName;
                ProgramType = programType;
                ProcessStatus = process.processStatus;
                ProcessTime = process.processTime;
                CPUPercentage = process.processPercent;

                IsDead = false;
            }

            /// <summary>
            /// The shown code sets this to true only in UpdateProcesses, when the row's process is
            /// missing from the latest controller list. The dispatcher pass that follows then
            /// removes the row.
            /// </summary>
            public bool IsDead { get; set; }
        }

        /// <summary>
        /// Accepts either a boxed UpdateSpeed or its exact, case-sensitive name, such as "High".
        /// Any other string makes Enum.Parse throw, and a null or non-string parameter leads to an
        /// exception too. Whenever the method returns normally, the result has a value.
        /// </summary>
        public static UpdateSpeed? ParseParameter(object parameter)
        {
            //eh.  If we are using XAML, the parameter will be a string.  Just to be helpful, however,
            //we allow the sender to set the parameter to a UpdateSpeed value.
            UpdateSpeed? speed = parameter as UpdateSpeed?;
            if (!speed.HasValue)
            {
                string sp = parameter as string;
                speed = (UpdateSpeed)Enum.Parse(typeof(UpdateSpeed), sp);
            }
            return speed;
        }

        /// <summary>
        /// Carries the target speed as its command parameter. Cmd_SetSpeed_Executed handles it.
        /// </summary>
        public static RoutedUICommand Cmd_SetSpeed = new RoutedUICommand("Set Speed", "Cmd_SetSpeed", typeof(ControllerProcessesControl));

        /// <summary>
        /// Builds the body of the high-speed warning: two command buttons that close the dialog
        /// with DialogResult true or false, followed by a "don't show again" check box.
        /// </summary>
        private object InitializeWarningContent(Sid.Windows.Controls.TaskDialog dialog)
        {
            System.Windows.Controls.StackPanel stack = new System.Windows.Controls.StackPanel();
            stack.Orientation = System.Windows.Controls.Orientation.Vertical;

            Sid.Windows.Controls.TaskDialogCommandButton expandButton = new Sid.Windows.Controls.TaskDialogCommandButton();
            Sid.Windows.Controls.TaskDialogCommandButtonHeader header = new TaskDialogCommandButtonHeader();
            header.Title = Jalvador.MotionPerfect.LocalResources.StringTable.StrYesChangeRefreshRate;
            header.Details = Jalvador.MotionPerfect.LocalResources.StringTable.StrThisOptionWillImpactSpeed;
            expandButton.Content = header;
            expandButton.Click += (o, e) =>
                {
                    dialog.TaskDialogWindow.DialogResult = true;
                    dialog.TaskDialogWindow.Close();
                };
            Image icon = new Jalvador.SharedLibrary.AlignedImage();
            icon.Source = new BitmapImage(new Uri("pack://application:,,,/JalvadorSharedLibrary;component/Images/GreenArrow.png", UriKind.RelativeOrAbsolute));
            icon.VerticalAlignment = VerticalAlignment.Center;
            icon.Margin = new Thickness(5);
            header.Icon = icon;

            stack.Children.Add(expandButton);


            expandButton = new Sid.Windows.Controls.TaskDialogCommandButton();
            header = new TaskDialogCommandButtonHeader();
            header.Title = Jalvador.MotionPerfect.LocalResources.StringTable.StrNoKeepCurrentRate;
            header.Details = Jalvador.MotionPerfect.LocalResources.StringTable.StrKeepCurrentUpdateRate;
            expandButton.Content = header;
            expandButton.Click += (o, e) =>
                {
                    dialog.TaskDialogWindow.DialogResult = false;
                    dialog.TaskDialogWindow.Close();
                };
            icon = new Jalvador.SharedLibrary.AlignedImage();
            icon.Source = new BitmapImage(new Uri("pack://application:,,,/JalvadorSharedLibrary;component/Images/GreenArrow.png", UriKind.RelativeOrAbsolute));
            icon.VerticalAlignment = VerticalAlignment.Center;
            icon.Margin = new Thickness(5);
            header.Icon = icon;

            stack.Children.Add(expandButton);

            //Donut show again check box
            CheckBox cb = new CheckBox();
            cb.Content = SharedLibrary.Properties.Localizable.StrDoNotDisplayThisMessageInTheFuture;
            cb.Margin = new Thickness(5, 5, 5, 0);
            // The inverter makes a checked box store false in
            // DisplayHighSpeedWarningForProcessViewer. That turns the prompt off for later
            // requests, and the TwoWay mode writes the change straight back to the settings
            // object.
            Binding bind = new Binding("DisplayHighSpeedWarningForProcessViewer");
            bind.Mode = BindingMode.TwoWay;
            bind.Source = Properties.Settings.Default;
            SharedLibrary.BooleanInverter i = new SharedLibrary.BooleanInverter();
            bind.Converter = i;
            cb.SetBinding(ToggleButton.IsCheckedProperty, bind);

            stack.Children.Add(cb);
            return stack;
        }

        /// <summary>
        /// Does nothing when the parameter names the speed already in use. Switching to High may
        /// first require confirmation; switching to Normal never does.
        /// </summary>
        private void Cmd_SetSpeed_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            UpdateSpeed? speed = ParseParameter(e.Parameter);

            if (speed.HasValue)
            {
                if (speed == _tool.UpdateSpeed)
                {
                    return;
                }

                if (speed == UpdateSpeed.High && Properties.Settings.Default.DisplayHighSpeedWarningForProcessViewer)
                {
                    Sid.Windows.Controls.TaskDialog d = new Sid.Windows.Controls.TaskDialog();
                    SharedLibrary.MPMessageBox.SetOutlook(d, SharedLibrary.MPMessageBox.Outlook.Question);
                    d.Header = Jalvador.MotionPerfect.LocalResources.StringTable.StrDoYouWantToChangeUpdateRate;

                    // Set dialog owner to MainWindow that creates the dialog
                    d.ParentWindowHandle = new WindowInteropHelper(Tool.MainWindow.Window).Handle;

                    // Show dialog as an modal dialog. This call blocks until the dialog is closed.
                    d.TaskDialogButton = TaskDialogButton.None;
                    d.Content = InitializeWarningContent(d);
                    d.Show();
                    // Closing the dialog without pressing either button leaves DialogResult null,
                    // which is treated the same as choosing "No".
                    if (!d.TaskDialogWindow.DialogResult.HasValue || !d.TaskDialogWindow.DialogResult.Value)
                    {
                        return;
                    }
                }


                // The tool is updated before the setting is written. The PropertyChanged that the
                // setting then raises reaches OnSettingsPropertyChanged with the same speed, which
                // the UpdateSpeed setter ignores.
                _tool.UpdateSpeed = speed.Value;
                Jalvador.MotionPerfect.Properties.Settings.Default.ProcessViewerUpdateSpeed = speed.Value;
                Jalvador.MotionPerfect.Properties.Settings.Default.Save();

                // Pushes the saved settings to other application domains, so their instances of
                // this tool can pick up the new speed as well.
                Solution.PropagateSettingsChangesCrossDomains<Jalvador.MotionPerfect.Properties.Settings>();
            }
        }

        /// <summary>
        /// Owns the row collection and the polling cycle for one control. Row updates use the
        /// current _updateScheme, and structural changes to Processes are made on the control's
        /// dispatcher.
        /// </summary>
        class MyTool : Jalvador.SharedLibrary.ToolWithPeriodicUpdate<ControllerProcessesControl>
        {
            /// <summary>
            /// Starts at Normal. The constructor then applies the saved speed, which replaces this
            /// scheme when the saved value differs.
            /// </summary>
            private UpdateScheme _updateScheme = UpdateScheme.CreateScheme(UpdateSpeed.Normal);
            public SharedLibrary.ObservableCollectionEx<ProcessItem> Processes { get; private set; }

            private const string _keyDisplaySystemProcesses = "DisplaySystemProcesses";

            /// <summary>
            /// The monitor is installed before the row is added, so the new row never shows an
            /// empty line cell.
            /// </summary>
            void AddProcess(ProcessItem pi)
            {
                _updateScheme.InitProcess(pi);
                Processes.Add(pi);
                // Any change in row count flags a window resize, which the end of the dispatcher
                // pass carries out.
                _deferredResize = true;
            }

            void RemoveProcess(int index)
            {
                Processes.RemoveAt(index);
                _deferredResize = true;
            }

            public string Error {get; private set;}
            public bool ExtendedInfo { get; private set; }

            bool _displaySystemProcesses = false;

            /// <summary>
            /// Changing the filter affects rows only on the next update pass: hidden system rows
            /// are removed then, and shown ones are added as new entries.
            /// </summary>
            public bool DisplaySystemProcesses
            {
                get { return _displaySystemProcesses; }
                set
                {
                    if (_displaySystemProcesses != value)
                    {
                        _displaySystemProcesses = value;
                        NotifyPropertyChanged(_keyDisplaySystemProcesses);
                        _deferredResize = true;
                    }
                }
            }

            /// <summary>
            /// A real change replaces the scheme, sets the base polling period to match, and gives
            /// every row a fresh monitor of the new kind, which discards any line history.
            /// </summary>
            public UpdateSpeed UpdateSpeed
            {
                get { return _updateScheme.UpdateSpeed; }
                set
                {
                    if (_updateScheme.UpdateSpeed != value)
                    {
                        _updateScheme = UpdateScheme.CreateScheme(value);
                        base.PeriodicUpdateRateMS = _updateScheme.PeriodicUpdateRateMS;
                        InitProcesses();
                        NotifyPropertyChanged("UpdateSpeed");
                    }
                }
            }

            void InitProcesses()
            {
                foreach (var p in Processes)
                {
                    _updateScheme.InitProcess(p);
                }
            }

            #region ctor
            /// <summary>
            /// ExtendedInfo is fixed here from the controller firmware's feature support. It
            /// controls both the process query and which grid columns the control keeps.
            /// </summary>
            internal MyTool(ControllerProcessesControl control)
                : base(control, ControllerProcessesControl._factory)
            {
                Title = Jalvador.MotionPerfect.LocalResources.StringTable.TitleControllerProcesses;
                Processes = new SharedLibrary.ObservableCollectionEx<ProcessItem>();
                ExtendedInfo = SharedLibrary.XSD.FeaturesHelper.IsFeatureSupported("PROCESS_X_Supported", Controller.FirmwareVersion);
                UpdateSpeed = Properties.Settings.Default.ProcessViewerUpdateSpeed;
            }

            #endregion

            #region tool wake/hibernate overrides

            /// <summary>
            /// Monitors are rebuilt on wake-up so history from before hibernation is not reused.
            /// Subscribing to settings lets speed changes made elsewhere apply while the tool is
            /// awake. OnHibernate undoes these steps in reverse order.
            /// </summary>
            protected override void OnWakeUp()
            {
                base.OnWakeUp();
                ActivatePeriodicUpdate();
                InitProcesses();
                Properties.Settings.Default.PropertyChanged += OnSettingsPropertyChanged;
            }


            protected override void OnHibernate()
            {
                Properties.Settings.Default.PropertyChanged -= OnSettingsPropertyChanged;
                this.DeactivatePeriodicUpdate();
                base.OnHibernate();
            }

            /// <summary>
            /// The property name is compared ignoring case. Only the update speed setting is acted
            /// on.
            /// </summary>
            void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (String.Compare(e.PropertyName, "ProcessViewerUpdateSpeed", true) == 0)
                {
                    this.UpdateSpeed = Properties.Settings.Default.ProcessViewerUpdateSpeed;
                }
            }

            #endregion

            #region xml
            /// <summary>
            /// The attribute is written only when it is true. FromXML defaults a missing attribute
            /// to false, so both cases read back the same.
            /// </summary>
            protected override bool ToXml(XElement xeContent)
            {
                bool result = base.ToXml(xeContent);
                if (DisplaySystemProcesses)
                {
                    xeContent.Add(new XAttribute(_keyDisplaySystemProcesses, DisplaySystemProcesses));
                    result = true;
                }
                return result;
            }

            protected override void FromXML(XElement xeToolContent)
            {
                base.FromXML(xeToolContent);
                DisplaySystemProcesses = SharedLibrary.LINQtoXMLExtensions.GetAttributeValueOrDefault<bool>(xeToolContent, _keyDisplaySystemProcesses, false);
            }

            #endregion

            #region update processes
            /// <summary>
            /// A program state change asks for a normal-priority update, not a full one.
            /// </summary>
            protected override void OnProgramStateChanged(SharedLibrary.ProgramStateEvent e)
            {
                AsyncUpdate(false);
            }

            /// <summary>
            /// A full update is queued at High priority, and any other update at None. Either way,
            /// UpdateProcessesFromController does the work with a communications context.
            /// </summary>
            public override void AsyncUpdate(bool fullUpdate)
            {
                AsyncHelper.AddAction(UpdateProcessesFromController, fullUpdate ? (int)Jalvador.SharedLibrary.AsyncActionPriority.High : (int)Jalvador.SharedLibrary.AsyncActionPriority.None);
            }

            /// <summary>
            /// Runs in two phases. First, existing rows are matched and updated in the calling
            /// context, and each matched entry is removed from the fetched list. Then a dispatcher
            /// action removes dead or filtered rows and turns the entries left in the list into new
            /// rows. That list is captured by the closure and must not be reused after this call.
            /// </summary>
            public void UpdateProcesses(Controller c, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
            {
                try
                {
                    bool extendedInfo = ExtendedInfo;

                    List<ProcessEntry> processes = c.GetProcessListFromController(context, extendedInfo);
                    Error = null;

                    foreach (var pi in Processes)
                    {
                        // A row matches only on the same process number and the same program name,
                        // ignoring case. Example: row (3, "MAIN") matches entry (3, "main"). If
                        // process 3 now runs "OTHER", the row is marked dead and the entry is
                        // added as a new row.
                        var process = processes.
                            FirstOrDefault(pr => pr.processNumber == pi.ProcessNumber &&
                                                 String.Compare(pr.programName, pi.ProgramName, ignoreCase: true) == 0);


                        if (process != null)
                        {
                            _updateScheme.UpdateProcess(pi, process, extendedInfo);
                            processes.Remove(process);
                        }
                        else
                        {
                            pi.IsDead = true;
                        }
                    }
                    _control.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        bool displaySystemProcesses = DisplaySystemProcesses;
                        //Remove dead processes
                        for (int i = 0; i < Processes.Count; /*No increment here, incremention is done in the for*/)
                        {
                            ProcessItem pi = Processes[i];
                            // Besides dead rows, this also drops system rows once
                            // DisplaySystemProcesses has been turned off.
                            if (pi.IsDead || (!displaySystemProcesses && pi.IsSystemProcess))
                            {
                                RemoveProcess(i);
                            }
                            else
                            {
                                ++i;
                            }
                        }
                        //Add new process with checking that it was not already created on the spot
                        foreach (var newProcess in processes)
                        {
                            // Each new row's program type comes from the remote state whose name
                            // matches the program name. When none matches, the type is invalid.
                            RemoteStateBase rs = c.FindRemoteStateByName(newProcess.programName);
                            var pi = new ProcessItem(newProcess, rs == null ? ProgramType_t.invalid : rs.Type);
                            if (displaySystemProcesses || ProcessItem.IsSystemProcessType(newProcess.processType) == false)
                            {
                                AddProcess(pi);
                            }
                        }

                        // However many rows were added or removed in this pass, the window is
                        // resized only once.
                        if (_deferredResize)
                        {
                            _deferredResize = false;
                            _control.DeferredResizeToContent();
                        }
                    }));
                }
                catch (ApplicationException e)
                {
                    Error = e.Message;
                }
            }

            static bool IsSystemType(ProcessEntry.ProcessType processType)
            {
                return (processType == ProcessEntry.ProcessType.PROCESS_SYS ||
                        processType == ProcessEntry.ProcessType.PROCESS_SYS);
            }

            /// <summary>
            /// Set by AddProcess, RemoveProcess and the DisplaySystemProcesses setter. Cleared by
            /// the dispatcher pass in UpdateProcesses once it has requested a resize.
            /// </summary>
            bool _deferredResize = false;

            /// <summary>
            /// Entry point queued by AsyncUpdate. It hands the tool's controller, cast to
            /// Controller, to UpdateProcesses together with the context.
            /// </summary>
            void UpdateProcessesFromController(Jalvador.CommunicationsLibrary.ICommunicationsContext context)
            {
                UpdateProcesses(Controller as Controller, context);
            }

            #endregion
        }

        #region singleton
        /// <summary>
        /// One factory serves every instance of the control. Its default position sizes the
        /// floating window to its content in both directions.
        /// </summary>
        static Jalvador.SharedLibrary.ToolPositionSettings _defaultPosition = new Jalvador.SharedLibrary.ToolPositionSettings(System.Windows.SizeToContent.WidthAndHeight);
        static Jalvador.SharedLibrary.ToolFactory<ControllerProcessesControl> _factory = new Jalvador.SharedLibrary.ToolFactory<ControllerProcessesControl>(_defaultPosition);
        public static SharedLibrary.ToolFactory<ControllerProcessesControl> Factory { get { return _factory; } }
        #endregion

        #region IToolControl
        public Jalvador.SharedLibrary.ITool Tool { get { return _tool; } }
        public IInputElement DefaultFocusedElement { get { return null; } }

        #endregion

        #region ctor
        /// <summary>
        /// The tool is created before InitializeComponent, so ExtendedInfo is already known when
        /// the columns are pruned. Without extended info, the CPU and time columns are removed
        /// because their values would never be updated.
        /// </summary>
        public ControllerProcessesControl()
        {
            _tool = new MyTool(this);
            // Required to initialize variables
            InitializeComponent();
            if(!_tool.ExtendedInfo)
            {
                __dgProcesses.Columns.Remove(__dgcolCPUPercentage);
                __dgProcesses.Columns.Remove(__dgcolProcessTime);
            }
            DeferredResizeToContent();
        }
        #endregion


        /// <summary>
        /// Queued at Background priority so it runs after pending layout work, when the grid's new
        /// size is known.
        /// </summary>
        internal void DeferredResizeToContent()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(ResizeToContent));
        }

        void ResizeToContent()
        {
            _tool.MainWindow.AdjustFloatingWindowSizeToToolContent(this);
        }

        #region internal data members
        MyTool _tool;
        #endregion

        #region INotifyPropertyChanged
        /// <summary>
        /// The control's own change notifications, separate from those raised by the tool and by
        /// each row.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
