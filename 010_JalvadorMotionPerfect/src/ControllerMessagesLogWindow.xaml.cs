/*
 * Shows controller messages in a dockable log view, docked at the bottom by default. MyTool sets a
 * fixed title once. On wake-up it subscribes OnControllerMessage to the controller's message
 * events, after running the base wake-up. On hibernate it runs the base hibernate and then removes
 * the handler. Each message is appended to __Log followed by a newline.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ControllerMessagesLogWindow.xaml
    /// </summary>
    public partial class ControllerMessagesLogWindow : UserControl, IToolControl
    {
        #region Factory

        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.Bottom);
        private static ToolFactory<ControllerMessagesLogWindow> _factory = new ToolFactory<ControllerMessagesLogWindow>(_defaultPosition);

        public static ToolFactory<ControllerMessagesLogWindow> Factory
        {
            get
            {
                return _factory;
            }
        }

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

        public ControllerMessagesLogWindow()
        {
            // MyTool's constructor only sets the title, so creating it before InitializeComponent
            // does not reach __Log.
            _tool = new MyTool(this);

            InitializeComponent();
        }

        private void OnControllerMessage(object sender, JalvadorEventArgs e)
        {
            // A newline is appended to every event, so each message lands on its own line.
            __Log.AsyncAppendMessage(e.eventString + "\n");
        }

        private class MyTool : Tool<ControllerMessagesLogWindow>
        {
            internal MyTool(ControllerMessagesLogWindow control)
                : base(control, _factory)
            {
                // The title is fixed text and does not depend on wake-up state, so it is set once
                // here.
                Title = StringTable.TitleControllerMessages;
            }

            protected override void OnWakeUp()
            {
                base.OnWakeUp();

                // The control's instance method is subscribed, and OnHibernate removes exactly
                // this pairing.
                Controller.Events.AddEventHandler(JalvadorEventArgs.JalvadorEventType_t.message, _control.OnControllerMessage);
            }

            protected override void OnHibernate()
            {
                base.OnHibernate();

                Controller.Events.RemoveEventHandler(JalvadorEventArgs.JalvadorEventType_t.message, _control.OnControllerMessage);
            }
        }
    }
}
