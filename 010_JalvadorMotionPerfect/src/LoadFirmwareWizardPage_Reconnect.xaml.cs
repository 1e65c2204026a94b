/*
 * Drives the reconnect step of firmware loading. Activation takes over the shared
 * CancelableOperation progress and UI hooks and queues Reconnect on the dispatcher, and
 * deactivation hands them back. Reconnect reads the flags left in Context by earlier steps
 * (FlashProgrammed, WasInBootMode, StoringPhase, ReconnectionPhase). From them it decides whether
 * to move a serial connection to a user-chosen port, then waits for the controller reset and may
 * run NEW ALL. A failed first wait leads to a power-cycle prompt and one more try, and the outcome
 * goes through ShowFinalResult. After a successful flash, an FPGA version check may set
 * ProgramFPGA and close the wizard.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;
using ICommunicationsContext = Jalvador.CommunicationsLibrary.ICommunicationsContext;
using Sid.Windows.Controls;
using Jalvador.SharedLibrary.XSD;
using XSD = Jalvador.SharedLibrary.XSD;
namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for LoadFirmwareWizardPage_Reconnect.xaml
    /// </summary>
    public partial class LoadFirmwareWizardPage_Reconnect : LoadFirmwareWizardPage, CancelableOperation.IUIHelper
    {
        /// <summary>
        /// Backs both navigation properties and is changed only through EnableNavigation, so the
        /// change notifications always go out with it.
        /// </summary>
        private bool _isReady;
        /// <summary>
        /// Holds the value of CancelableOperation.DisplayReadyAtTheEnd from before activation,
        /// because this page forces it off while active and restores it on deactivation.
        /// </summary>
        private bool _oldDisplayReadyAtTheEnd;

        public ProgressIndicator Progress
        {
            get;
            private set;
        }

        void OnMessageLogged(string message)
        {
            Logger.LogMessage(LogMessageType.Message, message);
        }

        ProgressIndicator nullProgress = new ProgressIndicator();

        /// <summary>
        /// DataContext is the page itself, so the XAML binds straight to Progress and the
        /// navigation properties.
        /// </summary>
        public LoadFirmwareWizardPage_Reconnect(WizardDialog dlg)
            : base(StringTable.StrReconnect, StringTable.StrReconnectingToController, dlg)
        {
            Progress = new ProgressIndicator();
            this.DataContext = this; //to enable use of binding and dependency properties

            PromptText = null;

            InitializeComponent();
        }

        void CancelableOperation.IUIHelper.ShowUIAndContinue()
        {
        }

        public override bool CanMoveToNextPage
        {
            get { return _isReady; }
        }

        public override bool CanMoveToPrevPage
        {
            get { return _isReady; }
        }

        /// <summary>
        /// Returns the page to idle: no FPGA programming requested, an empty log, the log view
        /// shown instead of the message panel, and navigation, Finish and Cancel all disabled until
        /// Reconnect finishes.
        /// </summary>
        public override void OnResetPage()
        {
            Context.ProgramFPGA = false;
            __TextBox.Text = string.Empty;

            ShowHideMessage(false, null, null, null);

            EnableNavigation(false);
        }

        /// <summary>
        /// Single switch for the ready state: it sets the backing flag and both wizard buttons,
        /// then raises notifications so bindings re-read CanMoveToNextPage and CanMoveToPrevPage.
        /// </summary>
        void EnableNavigation(bool enable)
        {
            _isReady = enable;
            Wizard.EnableFinishButton = Wizard.EnableCancelButton = enable;
            NotifyPropertyChanged("CanMoveToNextPage");
            NotifyPropertyChanged("CanMoveToPrevPage");
        }

        public override void OnActivatePage()
        {
            OnResetPage();
            // Set again at the end of Reconnect on every path that does not go through
            // FinishWizardWithCancel.
            Context.HasReconnected = false;

            if (Context.FlashProgrammed)
                __TextBox.Text = StringTable.StrWARNINGFlashProgrammingInProgress;

            //Setup UI
            CancelableOperation.UIHelper = this;

            // Activation and deactivation must pair up, or OnDeactivatePage restores a value saved
            // by the wrong activation.
            _oldDisplayReadyAtTheEnd = CancelableOperation.DisplayReadyAtTheEnd;
            CancelableOperation.DisplayReadyAtTheEnd = false;
            CancelableOperation.Progress = Progress;
            // The handler is removed in OnDeactivatePage, so paired activations don't stack
            // handlers. Reconnect is queued with BeginInvoke rather than called, so activation
            // returns before the long wait starts.
            Progress.MessageLogged += OnMessageLogged;

            //Start operation
            Dispatcher.BeginInvoke(new Action(Reconnect));
        }

        public override void OnDeactivatePage()
        {
            Progress.MessageLogged -= OnMessageLogged;

            CancelableOperation.Progress = null;
            CancelableOperation.UIHelper = null;
            CancelableOperation.DisplayReadyAtTheEnd = _oldDisplayReadyAtTheEnd;
            Wizard.EnableCancelButton = true;
        }

        /// <summary>
        /// Showing a message hides the log, shows the icon only when one is given, and relabels the
        /// close button from Cancel to Close. PromptText is set on both branches, so passing null
        /// clears it.
        /// </summary>
        void ShowHideMessage(bool showMessage, string message, ImageSource image, string promptText)
        {
            if (showMessage)
            {
                __log.Visibility = Visibility.Collapsed;
                __message.Visibility = Visibility.Visible;
                __messageText.Text = message;
                if (image != null)
                {
                    __messageIcon.Source = image;
                    __messageIcon.Visibility = Visibility.Visible;
                }
                else
                {
                    __messageIcon.Source = null;
                    __messageIcon.Visibility = Visibility.Collapsed;
                }
                CloseButtonText = StringTable.StrClose;
            }
            else
            {
                __message.Visibility = Visibility.Collapsed;
                __log.Visibility = Visibility.Visible;
                CloseButtonText = StringTable.StrCancel;
            }

            PromptText = promptText;
            UpdateLayout();
        }

        /// <summary>
        /// With no general error, the message is shown with the finish prompt and Cancel is
        /// disabled, leaving Finish as the only way out. With an error, Finish is disabled and the
        /// error text goes above the message with the stop icon, so the image argument is not used.
        /// </summary>
        void ShowFinalResult(string message, ImageSource image)
        {
            if (!Context.HasGeneralError)
            {
                ShowHideMessage(true, message, image, StringTable.StrPressFinishToCompleteSequence);
                Wizard.EnableCancelButton = false;
            }
            else
            {
                Wizard.EnableFinishButton = false;
                PromptText = null;
                string msg = Context.GeneralError + "\n\n" + message;
                ShowHideMessage(true, msg, WizardPageBase.IconStop, null);
            }
        }

        /// <summary>
        /// Disconnects in a worker under a short timeout context, logging and swallowing any
        /// exception from the worker or the call. It then records a reconnect failure, so
        /// ShowFinalResult takes its error branch and shows the cancellation text under that error.
        /// </summary>
        void FinishWizardWithCancel()
        {
            try
            {
                CancelableOperation.ExecuteInThread(oc =>
                {
                    var oldConnSetting = Controller.ConnectionSettings;
                    try
                    {
                        if ((Controller.ConnectionSettings as ConnectionSettingsSerial) != null && Context.WasInBootMode)
                        {
                            //Make sure that we send at least one CR
                            ReconnectHelper.SendCR();
                        }
                        Connection.Disconnect();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Error, ex.Message);
                    }
                },
                new TimeoutCommunicationsContext(100), 500);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message);
            }
            Context.GeneralError = StringTable.MsgFailedToReconnect;
            ShowFinalResult(StringTable.StrOperationCancelled, WizardPageBase.IconWarning);
            Wizard.EnableCancelButton = true;
        }

        /// <summary>
        /// Runs on the UI thread, with the blocking work pushed into CancelableOperation workers.
        /// ReconnectionPhase limits retries: a failed FirstAttempt becomes ConfirmSecondAttempt and
        /// recurses, and that call becomes SecondAttempt and asks for a power cycle. A
        /// SecondAttempt failure goes straight to the final result, so the reset wait runs at most
        /// twice.
        /// </summary>
        void Reconnect()
        {
            Context.ProgramFPGA = false;
            if (Context.ReconnectionPhase == LoadFirmwareContext.ReconnectPhase.ConfirmSecondAttempt)
            {
                Context.ReconnectionPhase = LoadFirmwareContext.ReconnectPhase.SecondAttempt;
                __TextBox.AsyncAppendMessage(StringTable.MsgPowerCycleAndReconnect + "\n");
                TaskDialogResult result = MPMessageBox.Show(MPMessageBox.Outlook.Information, Wizard,
                    StringTable.TitleLoadSystemSoftware, StringTable.MsgPowerCycleAndReconnect,
                    TaskDialogButton.OKCancel, TaskDialogResult.OK);

                // OK retries at once in the SecondAttempt phase, and anything else cancels the
                // wizard. The return keeps this pass from running the reset wait itself.
                if (result == TaskDialogResult.OK)
                    Reconnect();
                else FinishWizardWithCancel();
                return;
            }

            __TextBox.AsyncAppendMessage(StringTable.MsgReconnectingToController);
            Description = StringTable.MsgReconnectingToController;

            // Another port is offered only after a store that left a serially connected controller
            // in boot mode. A null answer means the prompt was cancelled.
            if (Context.FlashProgrammed && Context.WasInBootMode && (Controller.ConnectionSettings as ConnectionSettingsSerial) != null)
            {
                //before the reconnect, see if the port that was used for DUMP is to be used to send the image
                var connectionSettings = ConnectToPortAction.PromptForConnectionPort(Controller, ConnectionType.Ethernet); 
                if (connectionSettings != null)
                {
                    // Identical settings mean nothing is switched. Otherwise the worker sends a
                    // CR, drops the old link and connects with the new settings. On any exception
                    // it puts the original settings back, so the reset wait below uses whichever
                    // connection survived.
                    if (connectionSettings != Controller.ConnectionSettings)
                    {
                        //Save the original connection settings, to be restored after the reconnection
                        try
                        {
                            Progress.IsVisible = true;
                            CancelableOperation.ExecuteInThread(oc =>
                            {
                                ConnectionSettings originalSettings = Controller.ConnectionSettings;
                                try
                                {
                                    __TextBox.AsyncAppendMessage("\n" + String.Format(StringTable.MsgConnectingTo, connectionSettings.DescriptionNoType) + "\n");
                                    //Make sure the reset can be done via the override port
                                    ReconnectHelper.SendCR();

                                    // Disconnect from controller
                                    Connection.Disconnect();

                                    //Connect using settings given by user prompt
                                    Controller.ConnectionSettings = connectionSettings;
                                    Connection.Connect(Controller.ConnectionSettings, oc);
                                }
                                catch (Exception ex)
                                {
                                    Logger.LogMessage(LogMessageType.Error, ex.Message);
                                    Controller.ConnectionSettings = originalSettings;
                                }
                            }, new TimeoutCommunicationsContext(100), 500);
                            Progress.IsVisible = false;
                        }
                        catch (Exception ex)
                        {
                            Logger.LogMessage(LogMessageType.Error, ex.Message);
                        }
                    }
                }
                else
                {
                    //user cancelled, exit
                    FinishWizardWithCancel();
                    return;
                }
            }

            bool ret = false;
            bool hasWizardBeenCancelled = false;
            string exceptionMsg = string.Empty;

            try
            {
                EnableNavigation(false);
                Progress.IsVisible = true;
                ReconnectHelper.IsDumping = true;
                // Blocks until the controller comes back after its reset, reporting through
                // Progress. IsDumping is cleared here only when the wait succeeds.
                ret = ReconnectHelper.WaitForResetToComplete(Progress);
                if (ret)
                {
                    ReconnectHelper.IsDumping = false;
                    __TextBox.AsyncAppendMessage(StringTable.StrDone + "\n");
                    // Once the store step is over and neither the context nor the helper reports
                    // boot mode, the directory is reinitialized with NEW ALL under
                    // NewAllTimeoutMS. The log shows Done, Skipped when the context reports an
                    // unknown command, or Failed, and none of these changes ret.
                    if (Context.StoringPhase == LoadFirmwareContext.StorePhase.After)
                    {
                        var c = new TimeoutCommunicationsContext();
                        if (!Context.InBootMode && !ReconnectHelper.IsInBootMode)
                        {
                            __TextBox.AsyncAppendMessage(StringTable.MsgInitializingDirectory);

                            var f = CancelableOperation.ExecuteWithResultInThread(oc => LoadFirmwareWizard.CommandWithTimeout.Execute(Connection.CommandQueue, "NEW ALL", NewAllTimeoutMS, oc), c);
                            __TextBox.AsyncAppendMessage(f ? StringTable.StrDone : LoadFirmwareContext.IsUnknownCommand(c) ? StringTable.StrSkipped : StringTable.StrFailed);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                __TextBox.AsyncAppendMessage("\n" + ex.Message);
                exceptionMsg = ex.Message;
                // Because the type is compared exactly, only CancelableOperationException itself
                // counts as a user cancel, not a type derived from it.
                if (ex.GetType() == typeof(CancelableOperationException))
                    hasWizardBeenCancelled = true;
            }
            finally
            {
                EnableNavigation(true);
                Progress.IsVisible = false;
            }

            //Re-testing ret, in case the exception was thrown in a non fixable place
            if (!ret)
            {
                __TextBox.AsyncAppendMessage("\n" + StringTable.ErrFailedToRestoreConnection + "\n");
                // After the recursive call returns, this pass still runs to the end and sets
                // HasReconnected.
                if (Context.ReconnectionPhase == LoadFirmwareContext.ReconnectPhase.FirstAttempt && !hasWizardBeenCancelled)
                {
                    Context.ReconnectionPhase = LoadFirmwareContext.ReconnectPhase.ConfirmSecondAttempt;
                    Reconnect();
                }
                else ShowFinalResult(String.Format(StringTable.StrFailedToReconnect, exceptionMsg), WizardPageBase.IconWarning);
            }
            else if (Context.FlashProgrammed)
            {
                ShowFinalResult(StringTable.StrLoadFirmwareSuccessfull, WizardPageBase.IconInformation);
                //Only handle FPGA programming when the load of system was done and it was successfull
                try
                {
                    // The FPGA check uses the Controller command queue after the wizard's
                    // Connection is dropped. Any failure here is only logged as a warning, and the
                    // success message already shown stays.
                    Connection.Disconnect();
                    Controller.IsConnected = true;
                    if (Controller.IsConnected && ControllerSupportsFPGAProgramming)
                    {
                        IEnumerable<FPGA_PROGRAM.FPGAImage_t> images = null;
                        CancelableOperation.ExecuteInThread(oc =>
                        {
                            FPGA_PROGRAM.ExecuteEnumImages(Controller.CommandQueue, out images, oc);
                        },
                        new SimpleCommunicationsContext(), 500);
                        // The version word keeps the program type in bits 8–14 and the minor
                        // version in bits 0–7, so 0x0305 gives progType 3 and progMinor 5. The
                        // first image with Program 3 decides: with Version 6 the FPGA is out of
                        // date and the user is asked. If no image matches, it counts as up to
                        // date.
                        int ver = ProgramFPGAWizard.ControllerFPGAVersion(Controller);
                        int progMinor = ver & 0xFF;
                        int progType = (ver >> 8) & 0x7F;
                        bool isUpToDate = true;
                        foreach (var img in images)
                        {
                            if (img.Program == progType)
                            {
                                isUpToDate = (progMinor >= img.Version);
                                break;
                            }
                        }

                        if (!isUpToDate)
                        {
                            TaskDialogResult result = MPMessageBox.Show(MPMessageBox.Outlook.Warning, Wizard, StringTable.TitleProgramFPGA,
                                StringTable.StrNewerFPGAVersionAvailable, TaskDialogButton.YesNo, TaskDialogResult.Yes);
                            if (result == TaskDialogResult.Yes)
                                Context.ProgramFPGA = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Warning, ex.Message);
                }
            }
            else ShowFinalResult(StringTable.StrConnectionRestored, WizardPageBase.IconInformation);

            Context.HasReconnected = true;

            //Program the FPGA only after we disconnect ot the wizard
            if (Context.ProgramFPGA)
            {
                Wizard.DialogResult = true;
            }
        }

        /// <summary>
        /// Without StaticData, VERSION is read in a worker and parsed with the invariant culture,
        /// allowing surrounding spaces, a sign and a decimal point, so " 2.5" gives 2.5. A failed
        /// read or parse throws. The feature table must then allow FPGA_Programming for that
        /// version and the Context flag must be set. With StaticData, the controller's support flag
        /// and HasFPGAVersion decide.
        /// </summary>
        bool ControllerSupportsFPGAProgramming
        {
            get
            {
                if (Controller.StaticData == null)
                {
                    return CancelableOperation.ExecuteWithResultInThread(oc =>
                   {
                       Double fwVersion;
                       var v = new SystemVariable.Info_t("VERSION");
                       if (!SystemVariable.ExecuteGet(Controller.CommandQueue, v, null, oc) || !Double.TryParse(v.value, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out fwVersion))
                           //MC 7.0 onlyish, as fw after that should be reporting as a static version
                           throw new ApplicationException(StringTable.StrFailedToGetControllerFirmwareVersion);

                       bool supportsFLASH = XSD.FeaturesHelper.IsFeatureSupported("FPGA_Programming", fwVersion);
                       if (!supportsFLASH)
                           return false;

                       return Context.ControllerSupportsFPGAProgramming;
                   },
                                                                 new SimpleCommunicationsContext(), 500);
                }

                return Controller.SupportsFPGAProgramming && Controller.StaticData.HasFPGAVersion;
            }
        }
    }
}
