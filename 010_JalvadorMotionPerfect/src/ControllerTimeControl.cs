/*
 * Shows the controller's clock in a tool window and lets the user set it, either to the PC's
 * current time or to a date picked in a dialog. It also defines two WPF value converters. The
 * control creates its MyTool before InitializeComponent, and MyTool makes the controller's
 * TimeInterpolator the control's DataContext. Waking the tool subscribes to the interpolator and
 * enables it, and hibernating undoes both. A time write runs on a worker thread through
 * CancelableOperation, and any exception that reaches the caller is shown in an error box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Text;
using System.Globalization;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;



namespace Jalvador.MotionPerfect
{

    #region === Classes ===



    /// <summary>
    /// Tool to show and allow the user to change the time of the controller
    /// </summary>
    public partial class ControllerTimeControl : UserControl, IToolControl
    {

        #region === Private stuff ===

        /// <summary>
        /// Manual sizing with a 446 by 226 default; the factory below is built from this, so every
        /// instance starts from the same position settings.
        /// </summary>
        private static ToolPositionSettings _defaultPosition
            = new ToolPositionSettings(SizeToContent.Manual) { fwidth = 446, fheight = 226 };

        private static ToolFactory<ControllerTimeControl> _factory
            = new ToolFactory<ControllerTimeControl>(_defaultPosition);

        private MyTool _tool;



        /// <summary>
        /// My Tool class
        /// </summary>
        private class MyTool : Tool<ControllerTimeControl>
        {
            /// <summary>
            /// Fetched from the controller once, in the constructor, and used both as the binding
            /// source and as the target of Enable, Disable and ForceSync.
            /// </summary>
            public TimeInterpolator Interpolator { get; private set; }


            /// <summary>
            /// Constructor, inheriting base
            /// </summary>
            internal MyTool(ControllerTimeControl control)
                : base(control, _factory)
            {
                this.Title = StringTable.TitleControllerTimeControl;
                // The `as` cast yields null if the tool's controller is not a Controller, and the
                // member access would then throw, so this tool needs a Controller.
                Interpolator = (base.Controller as Controller).TimeInterpolator;
                _control.DataContext = Interpolator;
            }

            /// <summary>
            /// Handles only the first ControllerTime notification after a wake-up, and reacts by
            /// unsubscribing itself; it takes no other action.
            /// </summary>
            private void OnInterpolatorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "ControllerTime")
                {
                    Interpolator.PropertyChanged -= OnInterpolatorPropertyChanged;
                }
            }



            protected override void OnHibernate()
            {
                Interpolator.Disable();
                // Unsubscribing after Disable means a hibernated tool keeps no handler on the
                // shared interpolator.
                Interpolator.PropertyChanged -= OnInterpolatorPropertyChanged;
                base.OnHibernate();
            }

            protected override void OnWakeUp()
            {
                base.OnWakeUp();
                // Removing before adding keeps a single subscription even if OnWakeUp runs twice;
                // removing a handler that is not attached does nothing.
                Interpolator.PropertyChanged -= OnInterpolatorPropertyChanged;
                Interpolator.PropertyChanged += OnInterpolatorPropertyChanged;
                Interpolator.Enable();
            }

            /// <summary>
            /// Set the date and time in the controller
            /// </summary>
            public void SetControllerDateTime(DateTime date)
            {
                Controller controller = (base.Controller as Controller);
                try
                {
                    // Set the date and time only if the controller supports it, in a separate thread with a timeout
                    if (controller.SupportsDateAndTime)
                    {
                        // SetDateTime and ForceSync run in the same action, so the interpolator
                        // resyncs only after the write has returned; 500 is the timeout passed to
                        // ExecuteInThread.
                        CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
                            context =>
                            {
                                controller.SetDateTime(date, context);
                                Interpolator.ForceSync();
                            },
                            new SimpleCommunicationsContext(),
                            500);
                    }
                }
                catch (Exception e)
                {
                    MPMessageBox.Show(MPMessageBox.Outlook.Error,
                                       Jalvador.MotionPerfect.MainWindow.Instance,
                                       StringTable.StrOperationFailed,
                                       e.Message);
                }
            }
        }

        #endregion


        /// <summary>
        /// Factory
        /// </summary>
        public static ToolFactory<ControllerTimeControl> Factory { get { return _factory; } }

        public ITool Tool { get { return _tool; } }

        public System.Windows.IInputElement DefaultFocusedElement { get { return null; } }


        /// <summary>
        /// Constructor
        /// </summary>
        public ControllerTimeControl()
        {

            _tool = new MyTool(this);

            InitializeComponent();
        }


        /// <summary>
        /// Click event handler for Button_SyncWithPC
        /// </summary>
        private void Button_SyncWithPC_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            _tool.SetControllerDateTime(DateTime.Now);
        }


        /// <summary>
        /// Click event handler for button SetTime
        /// </summary>
        private void Button_SetTime_Click(object sender, RoutedEventArgs e)
        {
            // Show the dialog for changing time
            DateTimeWindow dlg = new DateTimeWindow();
            dlg.DateTimeSelected = _tool.Interpolator.ControllerTime;
            // Integer division truncates the current year to its century, so for the year 1987
            // this gives 1900 and the range runs up to the last second of 1999.
            dlg.MinDate = new DateTime((DateTime.Now.Year / 100) * 100, 1, 1);
            dlg.MaxDate = new DateTime(dlg.MinDate.Year+99, 12, 31, 23, 59, 59);
            // ShowChildDialog returns a nullable bool, so the time is written only on an explicit
            // true and not on false or null.
            if (_tool.MainWindow.ShowChildDialog(dlg) == true)
            {
                _tool.SetControllerDateTime(dlg.DateTimeSelected);
            }
        }
    }

    #endregion

    #region === Converters ===



    /// <summary>
    /// Converter to convert a time span to a string that looks like
    /// "[days period]hh:mm:ss.fff"
    /// </summary>
    public class TimeSpanToStringConverter : Singleton<TimeSpanToStringConverter>, IValueConverter
    {

        #region === IValueConverter methods ===

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a boxed TimeSpan, null included, gives UnsetValue, so the
            // binding falls back to its fallback or default value.
            if (value == null || !(value is TimeSpan))
            {
                return DependencyProperty.UnsetValue;
            }
            TimeSpan timeSpan = (TimeSpan)value;
            StringBuilder result = new StringBuilder(32);
            // With whole days present the days number carries its own sign. For example, 1 day
            // 2:03:04.5 becomes "1.02:03:04.500".
            if (timeSpan.Days != 0)
            {
                result.Append(timeSpan.Days);
                result.Append('.');
            }
            else if (timeSpan.Ticks < 0)
            {
                // The custom format string below writes no sign, so a negative span of less than a
                // day gets its '-' here. For example, minus 90 minutes gives "-01:30:00.000".
                result.Append('-');
            }
            result.Append(timeSpan.ToString("hh\\:mm\\:ss\\.fff"));
            return result.ToString();
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way, and a value typed back never reaches the source.
            return Binding.DoNothing;
        }

        #endregion
    }



    /// <summary>
    /// Converter to convert between a value of nullable type UpdateSpeed and a nullable bool
    /// </summary>
    public class UpdateSpeedToBooleanConverter : IValueConverter
    {

        #region === Methods ===

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ControllerProcessesControl.UpdateSpeed? item1 = ControllerProcessesControl.ParseParameter(value);
            ControllerProcessesControl.UpdateSpeed? item2 = ControllerProcessesControl.ParseParameter(parameter);
            // Compares the bound speed with the speed in the parameter. Lifted equality makes two
            // nulls equal, so this also returns true when neither side parses.
            return item1 == item2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool? isChecked = value as bool?;
            ControllerProcessesControl.UpdateSpeed? speed = ControllerProcessesControl.ParseParameter(parameter);
            // This is the radio-button pattern: a checked button writes its parameter's speed to
            // the source, and an unchecked or null value leaves the source unchanged.
            if (isChecked == true)
            {
                return speed;
            }
            return Binding.DoNothing;
        }

        #endregion
    }

    #endregion
}
