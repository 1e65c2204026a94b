/*
 * Runs the store-to-flash step of firmware loading and leaves the Context flags that the reconnect
 * page reads. Activation resets those flags, takes over the shared CancelableOperation progress
 * and UI hooks, and queues StoreSystem on the dispatcher, and deactivation restores the hooks.
 * StoreSystem moves StoringPhase to During, runs STORE in a worker and sets FlashProgrammed, and
 * possibly WasInBootMode, on success. StoringPhase ends at After whatever happens, and the wizard
 * then jumps to the finish page unless the user cancelled.
 */
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;
using System;
using System.Threading;
using Jalvador.SharedLibrary.XSD;
using System.Xml.Serialization;
namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for LoadFirmwareWizardPage_Store.xaml
    /// </summary>
    public partial class LoadFirmwareWizardPage_Store : LoadFirmwareWizardPage, CancelableOperation.IUIHelper
    {
        private bool _isReady;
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

        public LoadFirmwareWizardPage_Store(WizardDialog dlg)
            : base(StringTable.StrStore, StringTable.MsgStoringSystemSoftware, dlg)
        {
            Progress = new ProgressIndicator();
            this.DataContext = this; //to enable use of binding and dependency properties
            InitializeComponent();
            PromptText = null;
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

        public override bool SkipBackward
        {
            get { return true; }
        }

        public override void OnResetPage()
        {
            Context.StoringPhase = LoadFirmwareContext.StorePhase.Before;
            Context.FlashProgrammed = false;
            Description = StringTable.MsgStoringSystemSoftware;
            __TextBox.Text = string.Empty;
            _isReady = false;
            NotifyPropertyChanged("CanMoveToNextPage");
            NotifyPropertyChanged("CanMoveToPrevPage");
        }

        public override void OnActivatePage()
        {
            OnResetPage();
            CancelableOperation.UIHelper = this;
            // Saved before being forced off, so OnDeactivatePage can restore it.
            _oldDisplayReadyAtTheEnd = CancelableOperation.DisplayReadyAtTheEnd;
            CancelableOperation.DisplayReadyAtTheEnd = false;
            CancelableOperation.Progress = Progress;
            Progress.MessageLogged += OnMessageLogged;
            Dispatcher.BeginInvoke(new Action(StoreSystem));
        }

        public override void OnDeactivatePage()
        {
            Progress.MessageLogged -= OnMessageLogged;
            CancelableOperation.Progress = null;
            CancelableOperation.UIHelper = null;
            CancelableOperation.DisplayReadyAtTheEnd = _oldDisplayReadyAtTheEnd;
        }
        /// <summary>
        /// Cancel stays disabled while STORE runs. The timeout context is armed with StoreTimeoutMS
        /// so the log can tell a timeout from a plain failure.
        /// </summary>
        private void StoreSystem()
        {
            __TextBox.AsyncAppendMessage(StringTable.MsgStoringInEPROM___);
            Description = StringTable.MsgStoringInEPROM___;

            Wizard.EnableCancelButton = false;
            var c = new CommunicationsLibrary.TimeoutCommunicationsContext();
            try
            {
                Progress.IsVisible = true;
                Progress.IsIndeterminate = true;
                ReconnectHelper.IsDumping = true;
                Context.StoringPhase = LoadFirmwareContext.StorePhase.During;
                c.InitTimeout(StoreTimeoutMS);
                CancelableOperation.ExecuteInThread(oc =>
                {
                    var ret = CommunicationsLibrary.STORE.Execute(Connection.CommandQueue, oc);
                    // Logs Done on success, TimedOut when the context has expired, and Failed
                    // otherwise.
                    __TextBox.AsyncAppendMessage((ret ? StringTable.StrDone : c.IsExpired ? StringTable.StrTimedOut : StringTable.StrFailed) + "\n");
                    if (ret)
                    {
                        Context.FlashProgrammed = true;

                        //Example that shows the storage process might restart target if in boot mode
                        if (Connection.CommandQueue.IsInBootMode)
                        {
                            // Boot mode is recorded for the reconnect page, and RUN_SYSTEM is sent
                            // with that same text awaited as the terminator. Without boot mode a
                            // fixed 500 ms pause follows instead, and InBootMode is cleared on
                            // both branches.
                            Context.WasInBootMode = true;

                            //Do this silently, as going from download->ram mode would appear as execution error from CLI
                            __TextBox.AsyncAppendMessage("\n");
                            Connection.WriteDataAndWaitForTerminator("RUN_SYSTEM", oc, new[] { "RUN_SYSTEM" });
                        }
                        else
                        {
                            Thread.Sleep(500);
                        }
                        Context.InBootMode = false;
                    }
                    else
                    {
                        // Turns a failed STORE into an exception. It carries the controller's
                        // error string, a product-specific message for error number 142, or the
                        // generic error text when no error was reported.
                        string errStr = StringTable.StrError;
                        if (oc.Error != null)
                        {
                            if (oc.Error.ErrorNumber == 142)
                                errStr = String.Format(StringTable.ErrFirmwareNotForXController, Context.ProductName);
                            else
                                errStr = oc.Error.ErrorString;
                        }
                        throw new ApplicationException(errStr);
                    }
                }, c);
                _isReady = true;
                NotifyPropertyChanged("CanMoveToNextPage");
                NotifyPropertyChanged("CanMoveToPrevPage");
            }
            catch (Exception ex)
            {
                // On a cancel the catch returns at once: the finally block still re-enables Cancel
                // and sets StoringPhase to After, but GotoFinishPage is skipped and no error is
                // recorded. Other errors go into Context.GeneralError and are reported, and on any
                // failure _isReady stays false.
                __TextBox.AsyncAppendMessage("\n" + ex.Message + "\n");
                if (ex.GetType() == typeof(CancelableOperationException))
                    return;
                Context.GeneralError = ex.Message;
                Wizard.ReportError(ex.Message, StringTable.TitleLoadSystemSoftware);
            }
            finally
            {
                Wizard.EnableCancelButton = true;
                Progress.IsVisible = false;
                Context.StoringPhase = LoadFirmwareContext.StorePhase.After;
            }
            Wizard.GotoFinishPage();
        }
    }
}
