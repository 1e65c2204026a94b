/*
 * The final wizard step: it waits for the controller to come back after programming and reports
 * the overall result. Activation resets the page, clears HasReconnected, installs the page into
 * CancelableOperation's static settings like the program page does, and queues Reconnect.
 * Reconnect waits through the context's ReconnectHelper and re-enables navigation whatever the
 * outcome. ShowFinalResult then combines the reconnect result with the FPGAProgramError stored by
 * the program page. HasReconnected becomes true at the end, whether or not the reconnect
 * succeeded.
 */
using System;
using Jalvador.SharedLibrary;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ProgramFPGAWizardPage_Reconnect.xaml
    /// </summary>
    public partial class ProgramFPGAWizardPage_Reconnect : WizardPageBase, CancelableOperation.IUIHelper
    {
    	private bool _isReady;
    	private ProgressIndicator nullProgress = new ProgressIndicator();
    	
		public ProgramFPGAContext Context
		{
			get { return Wizard.DataContext as ProgramFPGAContext; }
		}

		public ProgressIndicator Progress { get; private set; }

		private void OnMessageLogged(string message)
		{
			Logger.LogMessage(LogMessageType.Message, message);
		}
		
        #region Constructor
        public ProgramFPGAWizardPage_Reconnect(WizardDialog dlg)
            : base(LocalResources.StringTable.StrReconnect,
                   LocalResources.StringTable.StrReconnectingToController, dlg)
        {
            Progress = new ProgressIndicator();

            // Let the child wizard page access the context
            DataContext = this;

            InitializeComponent();
        }
		#endregion
		
		#region Handle the CancelableOperation.IUIHelper
		void CancelableOperation.IUIHelper.ShowUIAndContinue()
		{
			// We don't need to do anything
		}
		#endregion
		#region Wizard Integration
		
		public override bool CanMoveToNextPage
		{
			get
			{
				return _isReady;
			}
		}

		public override bool CanMoveToPrevPage
		{
			get
			{
				return _isReady;
			}
		}

		/// <summary>
		/// Unlike the program page, this does not clear FPGAProgramError, so the programming
		/// outcome carries over into the final result.
		/// </summary>
		public override void OnResetPage()
		{
			__TextBox.Text = string.Empty;
			ShowHideMessage(false, null, null);
			EnableNavigation(false);
		}
		
		private void EnableNavigation(bool enable)
		{
			_isReady = enable;
			Wizard.EnableFinishButton = Wizard.EnableCancelButton = enable;
			NotifyPropertyChanged("CanMoveToNextPage");
			NotifyPropertyChanged("CanMoveToPrevPage");
		}
		
		bool _oldDisplayReadyAtTheEnd;
		public override void OnActivatePage()
		{
			OnResetPage();
			// Reset so the context reports a change again when Reconnect sets it back to true.
			Context.HasReconnected = false;

			// Connect to the controller and update the UI if a reset is needed
			CancelableOperation.UIHelper = this;
			_oldDisplayReadyAtTheEnd = CancelableOperation.DisplayReadyAtTheEnd;
			CancelableOperation.DisplayReadyAtTheEnd = false;
			CancelableOperation.Progress = Progress;
			Progress.MessageLogged += OnMessageLogged;
			
			Dispatcher.BeginInvoke(new Action(Reconnect));
		}

		public override void OnDeactivatePage()
		{
			Progress.MessageLogged -= OnMessageLogged;
			CancelableOperation.Progress = null;
			CancelableOperation.UIHelper = null;
			CancelableOperation.DisplayReadyAtTheEnd = _oldDisplayReadyAtTheEnd;
			
			// Re-enabled because ShowFinalResult may have disabled Cancel.
			Wizard.EnableCancelButton = true;
		}
		#endregion
		
        void ShowHideMessage(bool showMessage, string message, ImageSource image)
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
	        	
	        	CloseButtonText = LocalResources.StringTable.StrClose;
        	}
        	else
        	{
	        	__message.Visibility = Visibility.Collapsed;
	        	__log.Visibility = Visibility.Visible;
	        	
	        	CloseButtonText = LocalResources.StringTable.StrCancel;
        	}
        	
        	UpdateLayout();
        }

		/// <summary>
		/// If programming succeeded, shows the given message and image and disables Cancel.
		/// Otherwise it disables Finish and puts the stored error first with the stop icon. For
		/// example, error "E" and message "M" give "E", a blank line, then "M".
		/// </summary>
		private void ShowFinalResult(string message, System.Windows.Media.ImageSource image)
		{
			if (Context.FPGAProgrammed)
			{
				ShowHideMessage(true, message, image);
				Wizard.EnableCancelButton = false;
			}
			else
			{
				Wizard.EnableFinishButton = false;
				string msg = Context.FPGAProgramError + "\n\n" + message;
				ShowHideMessage(true, msg, IconStop);
			}
		}
        
		//Connect Controller
		void Reconnect()
		{
			__TextBox.AsyncAppendMessage(LocalResources.StringTable.MsgReconnectingToController);
			Description = LocalResources.StringTable.MsgReconnectingToController;
						
            bool success = false;
            bool abort = false;
            string errMessage = string.Empty;
            try
            {
                EnableNavigation(false);

				Progress.IsVisible = true;
				// Set before the wait and cleared only on success, so it stays true after a
				// failure or an exception.
				Context.ReconnectHelper.IsDumping = true;
                success = Context.ReconnectHelper.WaitForResetToComplete(Progress);
                // Don't do the filedump...
				
				if (success)
				{
					Context.ReconnectHelper.IsDumping = false;
					__TextBox.AsyncAppendMessage(LocalResources.StringTable.StrDone + "\n");
				}
            }
            catch (Exception ex)
            {
            	__TextBox.AsyncAppendMessage("\n" + ex.Message);
                errMessage = ex.Message;
                // Only the exact cancellation type sets abort, which makes the message shown as it
                // is rather than wrapped in the failed-to-reconnect text.
                if (ex.GetType() == typeof(CancelableOperationException))
                {
                    abort = true;
                }
			}
			finally
			{
				// Runs on every path, so Next, Previous, Finish and Cancel are all enabled before
				// ShowFinalResult disables one of them.
				EnableNavigation(true);
				Progress.IsVisible = false;
			}

			if (!success)
			{
				__TextBox.AsyncAppendMessage("\n" + LocalResources.StringTable.ErrFailedToRestoreConnection + "\n");
				
				// The warning icon passed here is used only if programming succeeded; otherwise
				// ShowFinalResult uses the stop icon.
				ShowFinalResult(abort ? errMessage : 
                                 string.Format(LocalResources.StringTable.StrFailedToReconnect, errMessage), 
                                 IconWarning);
			}
			else
			{
				// If programming failed, ShowFinalResult still puts the stored error first, so a
				// restored connection is reported with the stop icon.
				ShowFinalResult(Context.FPGAProgrammed ? LocalResources.StringTable.StrProgramFPGASuccessfull : LocalResources.StringTable.StrConnectionRestored, IconInformation);
			}
			
			// Set after the result is shown, whether or not the reconnect succeeded.
			Context.HasReconnected = true;
		}
    }
}
