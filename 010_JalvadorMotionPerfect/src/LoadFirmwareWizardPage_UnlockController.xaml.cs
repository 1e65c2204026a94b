/*
 * Wizard page that asks for a lock code and unlocks the controller before the firmware load
 * continues. On activation it shows only the unlock part of the lock code control and fetches a
 * lock hint in a background cancelable operation: it uses the LOCK command when the controller has
 * no static data, and the controller's own lock code call otherwise. The Next button follows the
 * control's CanStoreCode value. Next stores the code, sends the unlock, reports any failure and
 * raises PagePassed only on success; CreateLoadFirmwareWizard inserts this page first and, on
 * PagePassed, removes it and may add the memory card page.
 */
using System.Windows;
using System.ComponentModel;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using System;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for LoadFirmwareWizardPage_UnlockController
    /// </summary>
    public partial class LoadFirmwareWizardPage_UnlockController : LoadFirmwareWizardPage
    {
        /// <summary>
        /// Event triggered when this page passes.
        /// </summary>
        public event EventHandler PagePassed = delegate {};

        /// <summary>
        /// Initializes a new instance of the LoadFirmwareWizardPage_UnlockController class.
        /// </summary>
        /// <param name="dlg">Parent for this page.</param>
        public LoadFirmwareWizardPage_UnlockController
        (
            WizardDialog dlg
        ) : base
            (
                Jalvador.MotionPerfect.LocalResources.StringTable.TitleUnlockController,
                Jalvador.MotionPerfect.LocalResources.StringTable.MsgControllerIsLocked, 
                dlg
            )
        {
            this.InitializeComponent();
            // Relays the control's CanStoreCode changes as CanMoveToNextPage so the wizard
            // re-checks the Next button whenever the entered code changes.
            _lockCode.PropertyChanged += new PropertyChangedEventHandler(this.OnLockCodePropertyChanged);
        }
     
        /// <summary>
        /// Takes the base's parameterless constructor, so the page gets no title, message or
        /// dialog, but it wires the same lock code relay.
        /// </summary>
        public LoadFirmwareWizardPage_UnlockController()
        {
            this.InitializeComponent();
            _lockCode.PropertyChanged += new PropertyChangedEventHandler(this.OnLockCodePropertyChanged);
        }
      
        private void OnLockCodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only CanStoreCode matters here; every other property change of the control is
            // ignored.
            if (e.PropertyName == "CanStoreCode")
            {
                NotifyPropertyChanged("CanMoveToNextPage");
            }
        }

        /// <summary>
        /// The page has been actviated so set up the text to reflect the current state of the page.
        /// </summary>
        public override void OnActivatePage ()
        {
            _lockCode.LockUIVisible = System.Windows.Visibility.Collapsed;
        	_lockCode.UnlockUIVisible = System.Windows.Visibility.Visible;

            Controller controller = Context.Controller;
            string lockHint = string.Empty;
            // Only ApplicationException is caught below; other exceptions from the hint lookup
            // leave this method.
            try
            {
                // If there is a controller static data then the command is supported so give more information.
                if (controller.StaticData == null)
                {
                    // A failed LOCK query becomes an ApplicationException carrying the
                    // communications error text, which the catch block then shows as the hint.
                    Action<SimpleCommunicationsContext> unlockAction = delegate(SimpleCommunicationsContext oc)
                    {
                        string hint = string.Empty;
                        if (LOCK.ExecuteGetLockCode(controller.CommandQueue, out hint, oc))
                        {
                            lockHint = hint;
                        }
                        else
                        {
                            throw new ApplicationException(oc.Error.ErrorString);
                        }
                    };

                    CancelableOperation.ExecuteInThread(unlockAction, new SimpleCommunicationsContext(), 500);
                }
                else
                {
                    Action<SimpleCommunicationsContext> unlockAction = delegate(SimpleCommunicationsContext oc)
                    {
                        lockHint = controller.GetLockCode(oc);
                    };

                    CancelableOperation.ExecuteInThread(unlockAction, new SimpleCommunicationsContext(), 500);
                }
            }
            catch (ApplicationException ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message);
                lockHint = ex.Message;
            }

            // An empty hint on a direct mode connection is replaced with a message, so the user is
            // not shown a blank hint.
            if (string.IsNullOrEmpty(lockHint) && controller.ConnectionState == Jalvador.SharedLibrary.ConnectionState.DirectMode)
            {
                lockHint = LocalResources.StringTable.MsgNotAvailableInDirectMode;
            }

            _lockCode.LockHint = lockHint;
            // Clears any earlier entry so a code typed on a previous visit is not reused.
            _lockCode.ClearCode();

            base.OnActivatePage();
            // Raised after the code is cleared so the Next button reflects the empty entry.
            NotifyPropertyChanged("CanMoveToNextPage");
        }

        /// <summary>
        /// Returns true only after the unlock succeeds; false keeps the wizard on this page.
        /// </summary>
        public override bool OnNextPage()
        {
            Controller controller = Context.Controller;
            try
            {
                // If the control cannot store the entered code, the page stays put and no error is
                // reported here.
                if (!_lockCode.StoreCode())
                {
                    return false;
                }

                // If there is a controller static data then the command is supported so use that, otherwise use the unlock command.
                if (controller.StaticData == null)
                {
                    // Without static data the UNLOCK command is sent directly, and a refusal is
                    // turned into an ApplicationException that carries the formatted error
                    // message.
                    Action<SimpleCommunicationsContext> unlockAction = delegate(SimpleCommunicationsContext oc)
                    {
                        bool succeeded = UNLOCK.Execute(controller.CommandQueue, _lockCode.LockCode, oc);

                        if (!succeeded)
                        {
                            throw new ApplicationException( String.Format(LocalResources.StringTable.MsgUNLOCKError, oc.Error.ErrorString));
                        }
                    };

                    CancelableOperation.ExecuteInThread(unlockAction, new SimpleCommunicationsContext(), 500);
                }
                else
                {
                    Action<SimpleCommunicationsContext> unlockAction = delegate(SimpleCommunicationsContext oc)
                    {
                        CancelableOperation.Progress.LogMessage(LocalResources.StringTable.StrUnlockingController);
                        // Passing false asks the controller to unlock with the entered code.
                        controller.LockController(false, _lockCode.LockCode, oc);
                    };

                    CancelableOperation.ExecuteInThread(unlockAction, new SimpleCommunicationsContext(), 500);
                }
            }
            catch (CancelableOperationException)
            {
                // A cancelable operation exception just keeps the page, with no error report.
                return false;
            }
            catch (Exception ex)
            {
                // Any other failure, including a rejected UNLOCK, is logged and then shown through
                // the wizard's error report.
                Logger.LogMessage(LogMessageType.Error, ex.Message);
                Wizard.ReportError( String.Format(Jalvador.MotionPerfect.LocalResources.StringTable.ErrUnlockControllerMessage, ex.Message));
                return false;
            }


            // Raised only after the unlock succeeded, so the page's PagePassed handler runs and
            // takes this page out of the wizard.
            PagePassed(this, EventArgs.Empty);
            return true;
        }

        public override string NextButtonText
        {
            get
            {
                return LocalResources.StringTable.StrUnlock;
            }
            // The setter ignores assignments, so the Next button always reads as the unlock label.
            set
            {
            }
        }

        public override bool CanMoveToNextPage
        {
            get
            {
                // Guards against being asked before InitializeComponent has created the control.
                if (_lockCode == null)
                {
                    return false;
                }
                return _lockCode.CanStoreCode;
            }
        }

        public override string PromptText
        {
            get
            {
                return Jalvador.MotionPerfect.LocalResources.StringTable.StrPressUnlockToUnlockController;
            }
            // Ignores assignments, so the prompt text stays fixed.
            set
            {
            }
        }
    }
}
