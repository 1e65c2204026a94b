/*
 * Wraps a WPF control as a tool that switches between a hibernated and an awake state. The
 * constructor binds the control's DataContext to the tool and takes the required connection state
 * and default position from the factory, which rejects names it does not accept. WakeUp subscribes
 * to controller and main window events, registers the tool, loads saved settings from the main
 * window's XmlRegistry and then calls OnWakeUp. Hibernate calls OnHibernate and then undoes those
 * steps, saving the settings. A connection drop below the required state, or removal of the
 * controller, triggers Hibernate, and subclasses persist their own state by overriding ToXml and
 * FromXML.
 */
using System;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using System.Xml.Linq;
using System.Windows.Threading;

namespace Jalvador.SharedLibrary
{
    public class Tool<TControl> : NotifyPropertyChangedBase, ITool where TControl : FrameworkElement, IToolControl
    {
        private const string _keyTool = "Tool";

        protected readonly TControl _control = null;

        #region Overrides

        public virtual string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                NotifyPropertyChanged("Title");
            }
        }
        private string _title;

        public string Name
        {
            get
            {
                return _name;
            }
            private set
            {
                _name = value;
                // Position settings get their own registry key, "pos_" plus the tool name, while
                // the tool content is stored under the plain name.
                _posXmlName = "pos_" + value;
            }
        }
        private string _name = null;
        private string _posXmlName = null;

        public IToolFactory Factory
        {
            get { return _factory; }
        }

        public IMainWindow MainWindow
        {
            get { return MPSingletons.MainWindow; }
        }

        public IController Controller
        {
            get { return MPSingletons.Controller; }
        }

        public TControl Control
        {
            get
            {
                return _control;
            }
        }


        IToolControl ITool.Control 
        { 
            get 
            { 
                return _control; 
            }
        } 

        #endregion

        public Tool(TControl control, ToolFactoryBase factory, string toolName)
        {
            if (control == null)
            { throw new System.ArgumentNullException("control"); }

            _control = control;
            // Bindings in the control resolve against this tool, for example Title and
            // IsHibernated.
            _control.DataContext = this;

            if (factory == null)
            { throw new System.ArgumentNullException("factory"); }

            _factory = factory;
            Name = toolName;
            this.RequiredState = Factory.GetRequiredState(toolName);

            this.LastPosition = Factory.GetDefaultPositionCopy(toolName);
        }

        public Tool(TControl control, ToolFactory factory)
            : this(control, factory, factory.CreateToolName())
        { }

        /// <summary>
        /// Tools start hibernated, so nothing is subscribed or loaded until WakeUp is called.
        /// </summary>
        private bool _hibernated = true;
        public void WakeUp()
        {
            if (_hibernated)
            {
                Controller.ConnectionStateChanged += new OnConnectionStateChange(OnControllerConnectedStateChanging);
                MainWindow.ControllerRemoved += new ControllerRemovedHandle(OnControllerRemoved);

                MainWindow.ToolsRegistry.Register(this);
                // Deserialize returns early unless IsHibernated is true, so it has to run before
                // the flag is cleared below.
                Deserialize();

                OnWakeUp();

                _hibernated = false;
                NotifyPropertyChanged("IsHibernated");
            }
        }

        protected virtual void OnWakeUp() 
        {
        }

        public virtual void Hibernate()
        {
            if (!_hibernated)
            {
                // OnHibernate runs first, while subscriptions and the registry entry are still in
                // place.
                OnHibernate();
                _hibernated = true;
                NotifyPropertyChanged("IsHibernated");

                MainWindow.ToolsRegistry.Unregister(this);
                Serialize();

                // Removing a freshly created delegate still detaches the handler, because delegate
                // removal matches on target and method.
                MainWindow.ControllerRemoved -= new ControllerRemovedHandle(OnControllerRemoved);
                Controller.ConnectionStateChanged -= new OnConnectionStateChange(OnControllerConnectedStateChanging);
            }
        }

        protected virtual void OnHibernate()
        {
        }

        public virtual bool IsHibernated
        {
            get { return _hibernated; }
        }

        public virtual double ConnectionLoad
        {
            get { return 0; }
        }

        public void Serialize()
        {
            XmlRegistry reg = MainWindow == null ? null : MainWindow.XmlRegistry;
            if (reg != null)
            {
                XElement xeTool = new XElement(_keyTool);

                // When ToXml returns false, which is the default, earlier content saved under this
                // name is removed instead of storing an empty element.
                if (ToXml(xeTool))
                { reg.SetXmlContent(_name, xeTool); }
                else
                { reg.RemoveXmlContent(_name); }

                // The position is written on every save, whatever ToXml returned.
                reg.SetXmlContent(_posXmlName, LastPosition.ToXML());
            }
        }

        protected virtual bool ToXml(XElement xeContent)
        {
            return false;
        }

        static public XElement CreateToolContent(string toolName)
        {
            return new XElement(_keyTool);
        }

        public void Deserialize()
        {
            if (!IsHibernated)
                return;

            XmlRegistry reg = MainWindow == null ? null : MainWindow.XmlRegistry;
            XElement xeSavedData = reg == null ? null : reg.GetXmlContent(_name);
            // The saved content is searched for a child element named "Tool". If it is missing, an
            // empty one is used, so FromXML never gets null.
            XElement xeTool = (xeSavedData == null) ? null : xeSavedData.Element(_keyTool);
            if (xeTool == null)
            { xeTool = new XElement(_keyTool); }

            FromXML(xeTool);

            XElement xePos = reg == null ? null : reg.GetXmlContent(_posXmlName);
            // xePos is null when there is no registry or no saved position.
            LastPosition.FromXML(xePos);
        }

        protected virtual void FromXML(XElement xeToolContent)
        {
        }

        private readonly ToolFactoryBase _factory;


        public ConnectionState RequiredState { get; private set; }
        public ToolPositionSettings LastPosition { get; private set; }

        public void ResetLastPosition()
        {
            LastPosition = Factory.GetDefaultPositionCopy(Name);
        }

        #region Working

        private void OnControllerRemoved(IController c)
        {
            Hibernate();
        }

        /// <summary>
        /// Hibernation follows when the new state ranks below RequiredState, or on Disconnected
        /// whenever RequiredState is not Disconnected. For example, with RequiredState ToolMode,
        /// Disconnected hibernates the tool whatever its place in the enum.
        /// </summary>
        private bool CheckIfBelowRequiredConnectionState(ConnectionState newState)
        { return newState < RequiredState || (RequiredState != ConnectionState.Disconnected && newState == ConnectionState.Disconnected); }

        private void OnControllerConnectedStateChanging(object sender, ConnectionStateChangeArgs e)
        {
            if (CheckIfBelowRequiredConnectionState(e.NewState))
            {
                Hibernate();
            }
        }

        #endregion
    }


}
