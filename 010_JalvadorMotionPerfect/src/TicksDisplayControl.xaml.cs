/*
 * Shows how many ticks the controller reports, either as an absolute count or relative to a zero
 * point set with a button. MyTool is the control's DataContext. On each periodic update,
 * AsyncUpdate queues a delegate that runs the TICKS command through the controller's command queue
 * and stores the result in ControllerTicks. That setter also raises a change notification for
 * MeasuredTicks, which picks absolute or relative display. The Absolute flag is saved to and
 * restored from the tool's XML settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Ticks display control, shows how long since system was switched on.
    /// </summary>
    public partial class TicksDisplayControl : UserControl, IToolControl
    {
        #region "Constants"

        /// <summary>
        /// The window sizes itself to its content's width and starts 90 units high.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Width)
        {
            fheight = 90
        };

        private static readonly ToolFactory<TicksDisplayControl> _factory = new ToolFactory<TicksDisplayControl>(_defaultPosition);

        public static ToolFactory<TicksDisplayControl> Factory
        {
            get { return _factory; }
        }

        #endregion

        #region IToolControl 

        private MyTool _tool;
        public ITool Tool
        {
            get { return _tool; }
        }

        public IInputElement DefaultFocusedElement
        {
            // No element inside the control takes focus by default.
            get { return null; }
        }

        #endregion

        public TicksDisplayControl()
        {
            _tool = new MyTool(this);
            // The tool is assigned before InitializeComponent, so the XAML bindings see it from
            // the start.
            DataContext = _tool;

            InitializeComponent();
        }

        private void ButtonZero_Click(object sender, RoutedEventArgs e)
        {
            _tool.StartRelativeCount();
        }

        /// <summary>
        /// skeleton tool embodying class
        /// </summary>
        private class MyTool : ToolWithPeriodicUpdate<TicksDisplayControl>
        {
            internal MyTool(TicksDisplayControl control)
                : base(control, _factory)
            {
                Title = StringTable.TitleTicksDisplay;
            }

            /// <summary>
            /// Gets or sets a value indicating whether this <see cref="MyTool"/> to display since start of controller /> or zeroed.
            /// </summary>
            /// <value><c>True</c> if absolute, <c>false</c> if counted from start of counting.</value>
            public bool Absolute
            {
                get { return _absolute; }
                set { if (_absolute != value) { _absolute = value; NotifyPropertyChanged(_keyAbsolute); } }
            }
            const string _keyAbsolute = "Absolute";
            bool _absolute;

            /// <summary>
            /// Gets or sets the ticks as reported by controller.
            /// </summary>
            /// <value>The controller ticks.</value>
            public long ControllerTicks
            {
                get { return _controllerTicks; }
                // MeasuredTicks is derived from ControllerTicks, so both notifications are raised.
                set { if (_controllerTicks != value) { _controllerTicks = value; NotifyPropertyChanged("ControllerTicks"); NotifyPropertyChanged("MeasuredTicks"); } }
            }
            long _controllerTicks;

            /// <summary>
            /// Gets the measured ticks, this is either relative zeroed values or true controller ticks value.
            /// </summary>
            /// <value>The measured ticks.</value>
            public long MeasuredTicks
            {
                // In relative mode, the value is computed from _zeroTimestamp and the latest
                // ControllerTicks, so it changes with every tick update.
                get { return Absolute ? ControllerTicks : _zeroTimestamp - ControllerTicks; }
            }

            /// <summary>
            /// Starts the relative count.
            /// </summary>
            internal void StartRelativeCount()
            {
                // Uses the most recently read tick count; before any read succeeds, the zero point
                // is 0.
                _zeroTimestamp = _controllerTicks;
                Absolute = false;
            }

            long _zeroTimestamp;

            #region ToolWithPeriodicUpdate

            protected override void OnWakeUp()
            {
                base.OnWakeUp();
            }

            protected override void OnHibernate()
            {
                base.OnHibernate();
            }

            protected override bool ToXml(XElement xeContent)
            {
                base.ToXml(xeContent);
                // Saved under the "Absolute" attribute, the same key FromXML reads.
                xeContent.SetAttributeValue(_keyAbsolute, Absolute);

                return true;
            }

            protected override void FromXML(XElement xeToolContent)
            {
                base.FromXML(xeToolContent);

                try
                {
                    // A missing attribute means absolute display; an exception while reading
                    // leaves the current value unchanged.
                    Absolute = xeToolContent.GetAttributeValueOrDefault<bool>(_keyAbsolute, true);
                }
                catch (Exception)
                {
                }
            }

            public override void AsyncUpdate(bool fullUpdate)
            {
                AsyncHelper.AddAction(AsyncTranslateAndDisplayTicksDelegate, fullUpdate ? 0 : -1);
            }

            private void AsyncTranslateAndDisplayTicksDelegate(ICommunicationsContext context)
            {
                IController controller = Controller;
                // Skips the command when there is no controller or its connection state is at or
                // below ConnectionStopped.
                if (controller == null || controller.ConnectionState <= ConnectionState.ConnectionStopped)
                {
                    return;
                }

                try
                {
                    int ticks;
                    if (!TICKS.Execute(controller.CommandQueue, out ticks, context))
                    {
                        // A failed command is turned into an ApplicationException with the
                        // controller's error text, so the catch below logs it.
                        throw new ApplicationException(string.Format(StringTable.ErrCommandXFailedErrorY, "?TICKS", context.Error.ErrorString));
                    }

                    ControllerTicks = ticks;
                }
                catch (ApplicationException e)
                {
                    // Only ApplicationException is caught; logging it keeps an update error from
                    // escaping the queued action.
                    Logger.LogMessage(LogMessageType.Error, string.Format(StringTable.ErrPeriodicUpdateErrorX, e.Message));
                }
            }
            #endregion
        }
    }
}
