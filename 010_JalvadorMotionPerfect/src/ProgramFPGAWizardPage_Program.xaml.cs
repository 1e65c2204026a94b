/*
 * Reprograms the controller's FPGA with the selected image. On activation the page resets itself,
 * installs itself and its own progress indicator into CancelableOperation's static settings, and
 * queues DoProgram on the dispatcher. DoProgram connects in a worker thread, sends the program
 * command, then disconnects and reconnects. It records the outcome in the context's
 * FPGAProgramError, which the reconnect page reads later. OnDeactivatePage restores the static
 * settings, so it must pair with every activation.
 */
using System;
using System.Linq;
using Jalvador.SharedLibrary;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ProgramFPGAWizardPage_Program.xaml
    /// </summary>
    public partial class ProgramFPGAWizardPage_Program : WizardPageBase, CancelableOperation.IUIHelper
    {
    	/// <summary>
    	/// Gates both Next and Previous; stays false while programming runs.
    	/// </summary>
    	private bool _isReady;
    	/// <summary>
    	/// Swapped in while IsConnected is cleared, so progress from that step is not routed to the
    	/// page's own Progress.
    	/// </summary>
    	private ProgressIndicator nullProgress = new ProgressIndicator();
    	
		public ProgramFPGAContext Context
		{
			// Null if the wizard's DataContext is not a ProgramFPGAContext.
			get { return Wizard.DataContext as ProgramFPGAContext; }
		}

		public ProgressIndicator Progress { get; private set; }

		private void OnMessageLogged(string message)
		{
			Logger.LogMessage(LogMessageType.Message, message);
		}
		
        #region Constructor
        public ProgramFPGAWizardPage_Program(WizardDialog dlg)
            : base(LocalResources.StringTable.StrReProgram,
                   LocalResources.StringTable.StrProgrammingInProgress, dlg)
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
		
		public override string NextButtonText
		{
			get
			{
				return LocalResources.StringTable.StrReconnect;
			}
		}

		/// <summary>
		/// Clearing the error makes FPGAProgrammed true until DoProgram records a failure;
		/// navigation, Finish and Cancel are all disabled.
		/// </summary>
		public override void OnResetPage()
		{
			Context.FPGAProgramError = null;
			__TextBox.Text = string.Empty;
			ShowHideMessage(false, null, null);
			EnableNavigation(false);
		}
		
		private void EnableNavigation(bool enable)
		{
			_isReady = enable;
			// Sets both the Finish and Cancel buttons, not just the page's own navigation.
			Wizard.EnableFinishButton = Wizard.EnableCancelButton = enable;
			NotifyPropertyChanged("CanMoveToNextPage");
			NotifyPropertyChanged("CanMoveToPrevPage");
		}
		
		public override bool SkipBackward
		{
			get
			{
				return true;
			}
		}
		
		/// <summary>
		/// Saved so OnDeactivatePage can put the static setting back.
		/// </summary>
		bool _oldDisplayReadyAtTheEnd;
		public override void OnActivatePage()
		{
			OnResetPage();
			__TextBox.Text = LocalResources.StringTable.StrWARNINGFPGAProgrammingInProgress;

			// Connect to the controller and update the UI if a reset is needed
			CancelableOperation.UIHelper = this;
			_oldDisplayReadyAtTheEnd = CancelableOperation.DisplayReadyAtTheEnd;
			CancelableOperation.DisplayReadyAtTheEnd = false;
			CancelableOperation.Progress = Progress;
			Progress.MessageLogged += OnMessageLogged;
			
			// Queued rather than called, so OnActivatePage returns before programming starts.
			Dispatcher.BeginInvoke(new Action(DoProgram));
		}

		public override void OnDeactivatePage()
		{
			Progress.MessageLogged -= OnMessageLogged;
			CancelableOperation.Progress = null;
			CancelableOperation.UIHelper = null;
			CancelableOperation.DisplayReadyAtTheEnd = _oldDisplayReadyAtTheEnd;
		}
		#endregion
		
        /// <summary>
        /// Switches between the log view and the message view; a null image hides the icon, and the
        /// close button reads Close in message mode and Cancel otherwise.
        /// </summary>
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

        
		//Connect & ReProgram Controller
		void DoProgram()
		{
			//Get the connection Settings
			Controller c = Context.Controller;
			ControllerConnection conn = Context.Connection;
			
			// IsConnected is cleared while nullProgress is installed, and then the page's Progress
			// is restored.
			CancelableOperation.Progress = nullProgress;
			c.IsConnected = false;
			CancelableOperation.Progress = Progress;
			
			Progress.IsIndeterminate = true;
			Context.MainWindow.OpenOutputWindow();

			string error = null;
            try
            {
                // Cancel stays disabled while programming runs; the finally block re-enables it on
                // every path.
                Wizard.EnableCancelButton = false;
                
        		if (Context.SelectedImage == null)
				{
					// Caught below, so a missing selection shows the error and jumps to the finish
					// page without connecting.
					throw new ApplicationException(LocalResources.StringTable.StrFPGAVariantNotSelected);
				}
                int imageVersion = Context.SelectedImage.Program;

				// The lambda runs on a worker thread; the log text is written through
				// AsyncAppendMessage.
				CancelableOperation.ExecuteInThread(
            		(_oc) =>
					{
            			// Try to connect to the controller
            			conn.Connect(c.ConnectionSettings, _oc);

						__TextBox.AsyncAppendMessage("\n");
						__TextBox.AsyncAppendMessage(LocalResources.StringTable.StrProgrammingInProgress);
						Description = LocalResources.StringTable.StrProgrammingInProgress;
						if (!CommunicationsLibrary.FPGA_PROGRAM.ExecuteProgram(conn.CommandQueue,
						                                 imageVersion,
						                                 _oc))
						{
							// The worker records the error before throwing, but the catch below
							// shows ex.Message.
							error = _oc.Error.ErrorString;
							throw new ApplicationException(error);
						}
						__TextBox.AsyncAppendMessage(LocalResources.StringTable.StrDone + "\n");

						// Disconnect from the card and connect again
						conn.Disconnect();
						// Waits 100 ms between disconnecting and reconnecting.
						System.Threading.Thread.Sleep(100);
						conn.Connect(c.ConnectionSettings, _oc);
					}, 
					new Jalvador.CommunicationsLibrary.TimeoutCommunicationsContext(), 0);

				// Null unless the worker set it, so on success FPGAProgrammed becomes true.
				Context.FPGAProgramError = error;
				ShowHideMessage(true, LocalResources.StringTable.StrPowerCycleAndPressReconnect, IconWarning);
                // Only Next and Previous are enabled here; unlike EnableNavigation, the Finish
                // button is left as it was.
                _isReady = true;
    			NotifyPropertyChanged("CanMoveToNextPage");
    			NotifyPropertyChanged("CanMoveToPrevPage");
            }
            catch (Exception ex)
            {
				Context.FPGAProgramError = ex.Message;
				// The error was just set to ex.Message, so the stop icon shows unless that message
				// is empty, in which case the warning icon shows.
				ShowHideMessage(true, ex.Message, Context.FPGAProgrammed ? IconWarning : IconStop);
				
				// Cancellations are not reported as errors; the exact type is compared, so a
				// subclass would still be reported.
				if (ex.GetType() != typeof(CancelableOperationException))
				{
					Wizard.ReportError(ex.Message);
				}
				
				Wizard.GotoFinishPage();
            }
            finally
            {
                Wizard.EnableCancelButton = true;
            }
		}
    }
}
