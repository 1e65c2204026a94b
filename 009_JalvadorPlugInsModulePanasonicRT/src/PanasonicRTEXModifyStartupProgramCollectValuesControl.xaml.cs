/*
 * Displays the step that reads drive parameter values, backed by a view model. MyContext holds the
 * current drive, its position in the run, the progress, the remaining time and an error message,
 * and raises a change notification for each. The derived texts CurrentDriveText and
 * RemainingTimeText are notified whenever their inputs change. The control itself is created on
 * demand by MyContext.Control and takes the context as its DataContext.
 */
using System;
using System.Windows.Controls;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
    /// <summary>
    /// Interaction logic for PanasonicRTEXModifyStartupProgramCollectValuesControl.xaml
    /// </summary>
    public partial class PanasonicRTEXModifyStartupProgramCollectValuesControl : UserControl
    {
        /// <summary>
        /// View model of the step that reads the parameter values of the drives: the drive being read,
        /// the progress, the time left (hidden while negative) and the error that stopped the reading.
        /// </summary>
        internal class MyContext : Jalvador.SharedLibrary.NotifyPropertyChangedBase
        {
            private STARTUPProgramEditor _startupProgramParser;
            private PanasonicRTEXModifyStartupProgramCollectValuesControl _control;
            private PanasonicRTEXDrive _currentDrive;
            private int _currentDriveIndex;
            private int _numberOfDrives;
            private double _progress;
            /// <summary>
            /// A negative value means no estimate yet; RemainingTimeText stays empty until a
            /// non-negative time is set.
            /// </summary>
            private TimeSpan _remainingTime = TimeSpan.FromTicks(-1);
            private string _errorMessage;

            public MyContext(STARTUPProgramEditor startupProgramParser)
            {
                _startupProgramParser = startupProgramParser;
            }

            /// <summary>
            /// Lazily creates exactly one control per context; the control's constructor is
            /// private, so this property is the only way to get one.
            /// </summary>
            public PanasonicRTEXModifyStartupProgramCollectValuesControl Control
            {
                get
                {
                    if (_control == null)
                    {
                        _control = new PanasonicRTEXModifyStartupProgramCollectValuesControl(this);
                    }

                    return _control;
                }
            }

            public PanasonicRTEXDrive CurrentDrive
            {
                get { return _currentDrive; }
                set
                {
                    if (_currentDrive != value)
                    {
                        _currentDrive = value;
                        NotifyPropertyChanged("CurrentDrive");
                        // CurrentDriveText depends on the drive, so it is re-notified with it; the
                        // index and count setters below do the same.
                        NotifyPropertyChanged("CurrentDriveText");
                    }
                }
            }

            public int CurrentDriveIndex
            {
                get { return _currentDriveIndex; }
                set
                {
                    if (_currentDriveIndex != value)
                    {
                        _currentDriveIndex = value;
                        NotifyPropertyChanged("CurrentDriveIndex");
                        NotifyPropertyChanged("CurrentDriveText");
                    }
                }
            }

            public int NumberOfDrives
            {
                get { return _numberOfDrives; }
                set
                {
                    if (_numberOfDrives != value)
                    {
                        _numberOfDrives = value;
                        NotifyPropertyChanged("NumberOfDrives");
                        NotifyPropertyChanged("CurrentDriveText");
                    }
                }
            }

            /// <summary>
            /// "Processing A5N drive on axis 2 (1/3)"; empty until a drive is read.
            /// </summary>
            public string CurrentDriveText
            {
                get
                {
                    // Stays empty when there is no drive, or when the drive has no axis to report.
                    if (_currentDrive == null || _currentDrive.Axis == null)
                        return string.Empty;
                    // Index and count are shown exactly as set, with no adjustment, so the caller
                    // decides the numbering that appears in "(1/3)".
                    return string.Format(Properties.Localizable.StrProcessing_0_DriveOnAxis_1_2_3_, _currentDrive.Type, _currentDrive.Axis.Index, _currentDriveIndex, _numberOfDrives);
                }
            }

            public double Progress
            {
                get { return _progress; }
                set
                {
                    if (_progress != value)
                    {
                        _progress = value;
                        NotifyPropertyChanged("Progress");
                    }
                }
            }

            public TimeSpan RemainingTime
            {
                get { return _remainingTime; }
                set
                {
                    if (_remainingTime != value)
                    {
                        _remainingTime = value;
                        NotifyPropertyChanged("RemainingTime");
                        NotifyPropertyChanged("RemainingTimeText");
                    }
                }
            }

            public string RemainingTimeText
            {
                // Uses the minutes component only: 75 seconds shows "1:15", but 61 minutes 5
                // seconds shows "1:05" because the hour is dropped.
                get { return _remainingTime < TimeSpan.Zero ? string.Empty : _remainingTime.ToString(@"m\:ss"); }
            }

            public string ErrorMessage
            {
                get { return _errorMessage; }
                set
                {
                    if (_errorMessage != value)
                    {
                        _errorMessage = value;
                        NotifyPropertyChanged("ErrorMessage");
                    }
                }
            }
        }

        private MyContext _context;

        private PanasonicRTEXModifyStartupProgramCollectValuesControl(MyContext context)
        {
            // DataContext is set before InitializeComponent, so the XAML bindings see the context
            // from the start.
            DataContext = _context = context;
            InitializeComponent();
        }
    }
}
