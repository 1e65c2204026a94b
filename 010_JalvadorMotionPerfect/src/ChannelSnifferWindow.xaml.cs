/*
 * Shows the traffic on one controller channel in a dockable tool docked at the right, with one
 * instance per channel number. The factory takes the channel as a parameter and builds the tool's
 * reference name from it. On wake-up, MyTool maps the channel to an event type through s_map and
 * subscribes ChannelMonitor on Controller.Events. On hibernate it removes that same handler. Each
 * event is appended with an arrow prefix that shows its direction.
 */
using System.Windows;
using System.Windows.Controls;

using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ChannelSnifferWindow.xaml
    /// </summary>
    public partial class ChannelSnifferWindow : UserControl, IToolControl
    {
        #region Factory

        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.Right);
        private static ToolFactoryWithParam<ChannelSnifferWindow, int> _factory = new ToolFactoryWithParam<ChannelSnifferWindow, int>(_defaultPosition);

        public static ToolFactoryWithParam<ChannelSnifferWindow, int> Factory
        {
            get
            {
                return _factory;
            }
        }

        public const string s_kwChannel = "Channel";

        #endregion

        private MyTool _tool;
        public ITool Tool
        {
            get
            {
                return _tool;
            }
        }

        public System.Windows.IInputElement DefaultFocusedElement
        {
            get 
            { 
                return null; 
            }
        }

        public ChannelSnifferWindow(int iChannel)
        {
            _tool = new MyTool(this, iChannel);

            InitializeComponent();
        }

        private void ChannelMonitor(object sender, JalvadorEventArgs e)
        {
            // ◄ marks ControllerToPc and ► marks any other direction. No newline is added, so
            // eventString must carry its own line breaks.
            __Log.AsyncAppendMessage((e.eventDirection == ChannelDirection_t.ControllerToPc ? "◄" : "►") + e.eventString);
        }
        
        private class MyTool : Tool<ChannelSnifferWindow>
        {
            private readonly int _iChannel;

            internal MyTool(ChannelSnifferWindow control, int iChannel)
                : base(control, _factory, _factory.CreateRefName(iChannel))
            {
                _iChannel = iChannel;
            }

            public int Channel
            {
                get
                {
                    return _iChannel;
                }
            }

            private JalvadorEventArgs.JalvadorEventType_t ChannelToEvent(int channel)
            {
                // The channel indexes s_map directly. For example, channel 7 gives s_map[7] =
                // monitorChannel7, and channels 1 to 4 give NONE. A channel below 0 or above 9
                // throws IndexOutOfRangeException.
                return s_map[channel];
            }

            protected override void OnWakeUp()
            {
                Title = string.Format(StringTable.TitleChannelSnifferX, _iChannel);

                // The handler is the control's instance method, so the matching removal in
                // OnHibernate must pass the same event type and method.
                Controller.Events.AddEventHandler(ChannelToEvent(_iChannel), _control.ChannelMonitor);
            }

            protected override void OnHibernate()
            {
                // The event type is looked up again from the unchanged readonly channel, so it
                // matches the one used in OnWakeUp.
                Controller.Events.RemoveEventHandler(ChannelToEvent(_iChannel), _control.ChannelMonitor);
            }

            private void UpdateToolTitle()
            {
                // Produces the same title as OnWakeUp.
                Title = string.Format(StringTable.TitleChannelSnifferX, _iChannel);
            }

            /// <summary>
            /// Ten entries, one per channel 0 to 9. Only channels 0 and 5 to 9 have their own
            /// monitor events.
            /// </summary>
            private static readonly JalvadorEventArgs.JalvadorEventType_t[] s_map =
            {
                JalvadorEventArgs.JalvadorEventType_t.monitorChannel0,
                JalvadorEventArgs.JalvadorEventType_t.NONE,
                JalvadorEventArgs.JalvadorEventType_t.NONE,
                JalvadorEventArgs.JalvadorEventType_t.NONE,
                JalvadorEventArgs.JalvadorEventType_t.NONE,
                JalvadorEventArgs.JalvadorEventType_t.monitorChannel5,
                JalvadorEventArgs.JalvadorEventType_t.monitorChannel6,
                JalvadorEventArgs.JalvadorEventType_t.monitorChannel7,
                JalvadorEventArgs.JalvadorEventType_t.monitorChannel8,
                JalvadorEventArgs.JalvadorEventType_t.monitorChannel9,
            };
        }

    }
}
