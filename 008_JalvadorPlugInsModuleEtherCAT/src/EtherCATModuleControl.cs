using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using System.Text.RegularExpressions;
using ETHERCATChannel9Messages = System.Collections.Generic.Dictionary<string, System.Text.RegularExpressions.Regex>;
using System.Windows.Threading;
using System.IO;
using System.Windows.Media.Animation;
using System.Collections;
namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Controller module for the EtherCAT master in one slot. It tracks the master state, builds
    /// the child slave devices and reacts to async messages for its own slot.
    /// </summary>
    class EtherCATModuleControl : ControllerModuleControlBase<EtherCATDevice, EtherCATAxis>
    {
        private State_t? _masterState = null;
        public State_t? MasterState
        {
            get { return _masterState; }
            set
            {
                // PropertyChanged is raised only on a real change, including a change to or from
                // null.
                if (_masterState != value)
                {
                    _masterState = value;
                    NotifyPropertyChanged("MasterState");
                }
            }
        }

        public override object ContextMenu
        {
            get
            {
                if (base.ContextMenu == null)
                {
                    // The menu is loaded from the plug-in resources on first access and then
                    // reused.
                    base.ContextMenu = EtherCATPlugIn.Instance.Resources["ModuleContextMenu"];
                }
                return base.ContextMenu;
            }
        }
        private object _lockInit = new object();
        
        public EtherCATModuleControl(ControllerModule module)
            : base(module)
        {
            module.Controller.AsyncMessage += OnControllerAsyncMessage;
        }

        protected override bool InitializeCore(bool remote, bool force, ref bool childrenNeedInit, ICommunicationsContext context)
        {
            
            // Only one initialization runs at a time; forced re-initializations from async
            // messages and state changes wait here.
            lock(this._lockInit)
            {
                // A null IsInitialized means initialization has not run or has been invalidated.
                // Without force, the earlier result is returned unchanged.
                if (!force && IsInitialized != null)
                    return IsInitialized.Value;

                //make sure we're listening to the Controller's AsyncMessage event...this is not necessarily the same as always being connected to the controller
                Module.Controller.AsyncMessage -= OnControllerAsyncMessage;
                // The constructor has already subscribed, so removing first keeps one handler and
                // each message is handled once.
                Module.Controller.AsyncMessage += OnControllerAsyncMessage;

                //don't want to let the base class initialize our children...we need too look at some things first
                childrenNeedInit = false;

                //obtain a progress indicator, so we can tell the user what we are doing
                IProgressIndicator progress = CancelableOperation.Progress;

                IController controller = Module.Controller;
                int slot = Module.Slot;
                CommandQueue queue = controller.CommandQueue;

                Dispatcher dispatcher = Application.Current.Dispatcher;
                // Devices, axes and errors are cleared so that the result reflects only what the
                // slot reports now.
                ClearChildDevices();
                ClearAxes();
                ClearError();
                bool linkStatus = false;
                IEnumerable<DeviceInfo_t> devices;

                if (remote)
                {
                    progress.LogMessage(Localizable.StrReInitializingEtherCATNetwork);

                    //issue the INIT command to the slot
                    linkStatus = ETHERCAT.ExecuteInitProtocol(queue, slot, out devices, context);
                    // The failure is recorded here only when the controller lacks async messages.
                    // Otherwise errors reach SetError through OnControllerAsyncMessage.
                    if (!linkStatus && !EtherCATPlugIn.HasAsyncMessages)
                    {
                        SetError(context.Error.ErrorString);
                        Logger.LogMessage(LogMessageType.Error, context.Error.ErrorString);
                    }

                    //re-evaluate the controller's axis and digital IO configuration...the ECAT channel-3 initialization may have altered
                    //either (or both) of these things
                    controller.UpdateAxes(context);
                    controller.UpdateIOLines(context);
                }
                else
                {
                    linkStatus = ETHERCAT.ExecuteGetDevicesInfo(queue, slot, out devices, context);
                    if (!linkStatus && !EtherCATPlugIn.HasAsyncMessages)
                    {
                        SetError(context.Error.ErrorString);
                        Logger.LogMessage(LogMessageType.Error, context.Error.ErrorString);
                    }
                }

                // A full update queries link and master state whether or not async messages are
                // supported.
                SyncUpdateCore(true, context);
                
                if (devices != null)
                {
                    // Devices are created on the UI thread. The loop below walks Children rather
                    // than the returned list.
                    dispatcher.ExecuteInUIContext(() =>
                    {
                        foreach (var info in devices)
                        {
                            EtherCATDevice.Create(this, info);
                        }
                    });

                    //after we add the child devices to the collection, we can then initialize all of them
                    int deviceCount = devices.Count();
                    if (deviceCount > 0)
                    {
                        double progressVal = 0.0;
                        // Each child adds an equal share of the progress. For example, 4 devices
                        // give 25, 50, 75 and 100 percent.
                        double progressIncr = (100.0 / deviceCount);
                        using (new SimpleProgressHelper(progress, true))
                        {
                            progress.LogMessage(Localizable.StrInitializingEtherCATSlaveDevices);
                            foreach (EtherCATDevice child in Children)
                            {
                                child.Initialize(remote, force, context);
                                progress.Percentage = ++progressVal * progressIncr;
                            }
                            progress.ClearLog();
                        }
                    }
                }
                
                // The result is the link status from the INIT or device query. Child
                // initialization results do not change it.
                return linkStatus;
            }
        }

        protected override void DisposeCore()
        {
            base.DisposeCore();
            // Mirrors the constructor's subscription so a disposed module stops handling messages.
            Module.Controller.AsyncMessage -= OnControllerAsyncMessage;
        }

        public override bool CanModifySTARTUP
        {
            get
            {
                return false;
            }
        }

        public override IntelligentDriveModuleViewModel CreateViewModel()
        {
            return new IntelligentDriveModuleViewModel(this,
                                         new EtherCATDiagramControl.ViewModel(this),
                                         new IntelligentDevicesListViewModel<EtherCATDevicesListView, EtherCATAxis>(Axes,
                                             () => new EtherCATDevicesListView()));
        }

        protected override void SyncUpdateCore(bool fullUpdate, ICommunicationsContext context)
        {
            base.SyncUpdateCore(fullUpdate, context);
            // With async messages, state changes arrive as STATE messages, so polling happens only
            // on a full update.
            if (fullUpdate || !EtherCATPlugIn.HasAsyncMessages)
            {
                CommandQueue queue = MPSingletons.CommandQueue;
                int slot = Module.Slot;

                // get lowlevel link status
                bool linkStatus;
                if (ETHERCAT.ExecuteGetLinkStatus(queue, slot, out linkStatus, context))
                {
                    // Master state is queried only when the link is up. Every failure path sets
                    // MasterState to null so the UI shows it as unknown.
                    if (linkStatus)
                    {
                        // get ethercat master status (state)
                        State_t masterState;
                        if (ETHERCAT.ExecuteGetMasterState(queue, slot, out masterState, context))
                        {
                            MasterState = masterState;
                        }
                        else
                        {
                            SetError(Localizable.StrFailedToGetMasterSState);
                            MasterState = null;
                        }
                    }
                    else
                    {
                        SetError(Localizable.StrNoConnectionBetweenMasterAndSlaves);
                        MasterState = null;
                    }
                }
                else
                {
                    SetError(Localizable.StrFailedToGetLinkStatus);
                    MasterState = null;
                }
            }

        }

        /// <summary>
        /// Asks the slot to move the network to newState, then runs a forced local
        /// re-initialization on a background operation.
        /// </summary>
        public void SetNewState(State_t newState)
        {
            //compare new and old states...if equil, we don't need to do anything
            if (newState == MasterState)
                return;

            try
            {
                var del = new Action<SimpleCommunicationsContext>((oc) =>
                {
                    CancelableOperation.Progress.LogMessage(string.Format(Localizable.StrChangingEtherCATNetworkStateTo_0_,
                        EtherCATStateConverter.StateToString(newState)));
                    
                    //set the initialized state to null to signify that we are about to perform a full, remote initialization
                    IsInitialized = null;

                    //tell the slot to change the ECAT network's state
                    ControllerModule module = Module;
                    // Returning false means the slot rejected the change; the re-initialization
                    // below is then skipped.
                    if (!ETHERCAT.ExecuteSetRingState(module.Controller.CommandQueue, module.Slot, newState, oc))
                    {
                        throw new ApplicationException(oc.Error.ErrorString);    //this will propogate back out to the catch block below, so that the error context isn't set.
                    }

                    //now, initialize the device(s), it will query all the stuff it needs based on the network's new state
                    Initialize(false, true, oc);
                });

                //execute the lambda in a thread, to ensure that UI doesn't appear hung
                CancelableOperation.ExecuteInThread(del);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message);
            }
        }

        /// <summary>
        /// The pattern matches "%[ETHERCAT slot STATE n]" or "%[ETHERCAT slot WARNING|ERROR] text".
        /// It also matches a bare "%[ETHERCAT slot", where type is empty and the message falls to
        /// the default case.
        /// </summary>
        private static Regex s_regexEtherCATChannel9Message = new Regex(@"%\[ETHERCAT\s+(?<slot>\d+)\s+(?:(?<type>STATE)\s+(?<state>\d+)\]|(?<type>WARNING|ERROR)\]\s+(?<message>.+)|)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private void OnControllerAsyncMessage(IController sender, string eventMsg)
        {
            //for now, process ALL ECAT messages.
            Match m = s_regexEtherCATChannel9Message.Match(eventMsg);
            if (m.Success)
            {
                //extract the groups from the match
                var g = m.Groups;

                // The slot group is outside the alternation, so it holds digits on every
                // successful match.
                int slot = int.Parse(g["slot"].Value);
                if (slot != Module.Slot)
                {
                    //this message doesn't apply to our module (it's from a different slot number)
                    return;
                }

                string messageType = g["type"].Value;
                // The comparison is case-sensitive even though the pattern ignores case. A
                // lowercase type matches the pattern but reaches default and is ignored.
                switch (messageType)
                {
                    case "STATE":
                        {
                            //reported change in master state
                            int newState = int.Parse(g["state"].Value);

                            //update our property
                            switch (newState)
                            {
                                // Codes are single bits: 1, 2, 4 and 8. Any other value, including
                                // combinations, becomes Unknown and is logged.
                                case 1 :
                                    MasterState = State_t.Init;
                                    break;
                                case 2:
                                    MasterState = State_t.PreOperational;
                                    break;
                                case 4:
                                    MasterState = State_t.SafeOperational;
                                    break;
                                case (1 << 3):
                                    MasterState = State_t.Operational;
                                    break;
                                default:
                                    MasterState = State_t.Unknown;
                                    Logger.LogMessage(LogMessageType.Error, string.Format(Localizable.StrUnknownETHERCATState_0_Reported, newState));
                                    break;
                            }

                            //ECAT module state has changed...the whole module's state may have changed with it, so
                            //dispatch a re-initialization onto the UI hread
                            if (IsInitialized != null)
                            {
                                // Re-initialization happens only after initialization has been
                                // attempted. It is posted to the UI dispatcher and then run as a
                                // background operation, not inside the message callback.
                                MPSingletons.App.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
                                    {
                                        Initialize(false, true, oc);
                                    });
                                }));
                            }
                            break;
                        }
                    case "WARNING":
                    case "ERROR":
                        {
                            //ECAT error or warning message reported
                            //set this device's status to error, property change events will fire...then log a message to the message window
                            string m_message = g["message"].Value;
                            SetError(m_message);
                            Logger.LogMessage(messageType == "ERROR" ? LogMessageType.Error : LogMessageType.Warning, string.Format(Localizable.StrETHERCATSlot_0_1_, slot, m_message));
                            break;
                        }
                    default:
                        break;
                }
            }
        }


        public override void OpenToolWindow()
        {
            EtherCATDiagnosticInfoWizard wizard = new EtherCATDiagnosticInfoWizard(this);
            MPSingletons.MainWindow.ShowChildDialog(wizard.Dialog);
        }


        /// <summary>
        /// Forced local re-initialization on a background operation, without the INIT protocol.
        /// </summary>
        private void RefreshDevices()
        {
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>( ( oc ) =>
            {
                Initialize( false, true, oc );
            });
        }
    }
}
