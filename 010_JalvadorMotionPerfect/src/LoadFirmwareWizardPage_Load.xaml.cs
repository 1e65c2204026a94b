/*
 * Runs the firmware load step of the wizard: on activation it resets its state, points the static
 * CancelableOperation's progress and UI helper at this page, and queues LoadSystem on the
 * dispatcher. LoadSystem connects on a worker thread and, outside boot mode, halts programs and
 * motion; LoadSystemCore then deletes stored programs, transfers Context.FileName and reconnects.
 * If halting fails the page shows a warning and waits for confirmation, and Next then runs
 * ContinueLoading, which goes straight to LoadSystemCore. Any exception sets Context.GeneralError,
 * is shown and jumps to the finish page; deactivation restores the shared CancelableOperation
 * settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
	public partial class LoadFirmwareWizardPage_Load : LoadFirmwareWizardPage, CancelableOperation.IUIHelper
	{
		/// <summary>
		/// _isReady is set only after a successful transfer and unlocks both Next and Back;
		/// _preLoadFailed marks a failed halt awaiting confirmation.
		/// </summary>
		bool _isReady = false;
		bool _preLoadFailed = false;

		#region ProgressIndicator

		public ProgressIndicator Progress
		{
			get;
			private set;
		}

		/// <summary>
		/// Swapped in while LoadSystem sets Controller.IsConnected to false, so progress from that
		/// disconnect goes to this indicator instead of the bound Progress.
		/// </summary>
		private ProgressIndicator nullProgress = new ProgressIndicator();

		/// <summary>
		/// Attached to Progress.MessageLogged while the page is active; forwards each message to
		/// the logger.
		/// </summary>
		void OnMessageLogged(string message)
		{
            Logger.LogMessage(LogMessageType.Message, message);
		}

		#endregion

		#region Constructor

		public LoadFirmwareWizardPage_Load(WizardDialog dlg) :
			base(StringTable.StrLoad, StringTable.MsgLoadingSystemSoftware, dlg)
		{
			Progress = new ProgressIndicator();
			this.DataContext = this;
			InitializeComponent();
		}

		#endregion

		#region CancelableOperation.IUIHelper interface

		void CancelableOperation.IUIHelper.ShowUIAndContinue()
		{
		}

		#endregion

		#region WizardPageBase interface

		public override bool OnNextPage()
		{
			// After a failed halt Next does not advance: it clears the flag, queues
			// ContinueLoading and returns false so the wizard stays on this page.
			if (_preLoadFailed)
			{
				_preLoadFailed = false;
				NotifyPropertyChanged("CanMoveToNextPage");
				Dispatcher.BeginInvoke(new Action(ContinueLoading));
				return false;
			}
			return base.OnNextPage();
		}

		public override bool CanMoveToNextPage
		{
			get
			{
				// Next is enabled once loading finished, or after a failed halt once
				// ConfirmationDone has been set.
				return _isReady || (_preLoadFailed && ConfirmationDone);
			}
		}

		public override bool CanMoveToPrevPage
		{
			get
			{
				return _isReady;
			}
		}

		public override bool SkipBackward
		{
			get
			{
				return true;
			}
		}

		public override void OnResetPage()
		{
			base.OnResetPage();
			__TextBox.Text = string.Empty;
			Context.FlashProgrammed = false;
			Context.GeneralError = string.Empty;
			ShowHideMessage(false, null, null, null);
			// Clearing all flags and raising the three notifications lets bound buttons and the
			// confirmation UI return to their initial state.
			_isReady = false;
			_preLoadFailed = false;
			_confirmationDone = false;
			NotifyPropertyChanged("CanMoveToNextPage");
			NotifyPropertyChanged("CanMoveToPrevPage");
			NotifyPropertyChanged("NeedsConfirmation");
		}

		public bool NeedsConfirmation
		{
			get
			{
				return _preLoadFailed;
			}
		}

		bool _confirmationDone = false;
		public bool ConfirmationDone
		{
			get
			{
				return _confirmationDone;
			}

			set
			{
				// Only real changes notify; true shows the default prompt, false clears it, and
				// Next's enablement is re-evaluated either way.
				if (_confirmationDone != value)
				{
					_confirmationDone = value;
					NotifyPropertyChanged("ConfirmationDone");
					if (_confirmationDone)
						PromptText = WizardPageBase.DefaultPromptText;
					else
						PromptText = string.Empty;

					NotifyPropertyChanged("CanMoveToNextPage");
				}
			}
		}

		#endregion

		bool _oldDisplayReadyAtTheEnd = false;

		public override void OnActivatePage()
		{
			// Reset first so a page reached again starts with no leftover flags, log text or
			// message.
			OnResetPage();
			
            // prepare cancelable operation
            CancelableOperation.UIHelper = this;
            // change the ready message
            _oldDisplayReadyAtTheEnd = CancelableOperation.DisplayReadyAtTheEnd;
            // The previous value is kept so OnDeactivatePage can restore it.
            CancelableOperation.DisplayReadyAtTheEnd = false;

			CancelableOperation.Progress = Progress;
			Progress.MessageLogged += OnMessageLogged;

			// Queued rather than called, so activation returns before the load starts.
			Dispatcher.BeginInvoke(new Action(LoadSystem));
		}

		public override void OnDeactivatePage()
		{
			// Undoes each assignment from OnActivatePage so CancelableOperation no longer reports
			// to this page.
			Progress.MessageLogged -= OnMessageLogged;
			CancelableOperation.Progress = null;
			CancelableOperation.UIHelper = null;
            // restore the ready message
            CancelableOperation.DisplayReadyAtTheEnd = _oldDisplayReadyAtTheEnd;
        }

		void ShowHideMessage(bool showMessage, string message, ImageSource image, string promptText)
		{
			// Controls are changed only on the UI thread; calls from worker threads, such as
			// LoadSystem's lambda, re-post themselves through the dispatcher with the same
			// arguments.
			if (CheckAccess())
			{
				// True hides the log, shows the message with an optional icon and sets the close
				// button to Close; false restores the log and Cancel.
				if (showMessage)
				{
					__log.Visibility = Visibility.Hidden;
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
						__messageIcon.Visibility = Visibility.Hidden;
					}
					CloseButtonText = StringTable.StrClose;
				}
				else
				{
					__message.Visibility = Visibility.Hidden;
					__log.Visibility = Visibility.Visible;
					CloseButtonText = StringTable.StrCancel;
				}
				PromptText = promptText;
				UpdateLayout();
			}
			else
			{
				Dispatcher.BeginInvoke(new Action(() => ShowHideMessage(showMessage, message, image, promptText)));
			}
		}

		void LoadSystemCore(ICommunicationsContext oc)
		{
			// Outside boot mode, stored programs are deleted first; a failure aborts the load with
			// its message as an ApplicationException.
			if (!Context.InBootMode)
			{
				string errorMessage = string.Empty;
				if (!ExecuteDeleteAllPrograms(ref errorMessage))
					throw new ApplicationException(errorMessage);
			}

			// load and start the new system software
			__TextBox.AsyncAppendMessage(StringTable.MsgLoadingSystemSoftware);
			Description = StringTable.MsgLoadingSystemSoftware;
			// The helper links connection events to the shared progress only for the duration of
			// the transfer.
			using (new ConnectionProgressHelper(Connection.Events, CancelableOperation.Progress))
			{
				if (!Connection.TransferSystemSoftwareFromPcToController(Context.FileName, oc))
				{
					__TextBox.AsyncAppendMessage(StringTable.StrFailed + "\n");
					throw new ApplicationException(StringTable.ErrLoadingSoftwareToControllerFailed);
				}
			}
			__TextBox.AsyncAppendMessage(StringTable.StrDone + "\n");
			Connection.Disconnect();
			// need to sleep, otherwise the next connect will fail!!!
			System.Threading.Thread.Sleep(100);
			// Reconnecting with the controller's connection settings leaves a live connection
			// after the transfer.
			Connection.Connect(Controller.ConnectionSettings, oc);
		}

		void ContinueLoading()
		{
			try
			{
				// Runs on the UI thread after the queued Next press; clearing the flag first hides
				// the confirmation before the load starts.
				_preLoadFailed = false;
				NotifyPropertyChanged("NeedsConfirmation");
				ShowHideMessage(false, null, null, null);
				CancelableOperation.ExecuteInThread((SimpleCommunicationsContext oc) =>
					{
						LoadSystemCore(oc);
					},
					new SimpleCommunicationsContext(), 0
				);
				// Reached only when LoadSystemCore returned without throwing.
				ShowHideMessage(true, StringTable.StrWarningNotToPowerOffControllerDuringStoreOperation,
					WizardPageBase.IconWarning, WizardPageBase.DefaultPromptText);
				_isReady = true;
				NotifyPropertyChanged("CanMoveToNextPage");
				NotifyPropertyChanged("CanMoveToPrevPage");
			}
			catch (Exception e)
			{
				Context.GeneralError = e.Message;
				ShowHideMessage(true, e.Message, WizardPageBase.IconStop, null);
				// A CancelableOperationException is not reported as an error, but still ends at
				// the finish page like any other failure.
				if (e.GetType() != typeof(CancelableOperationException))
					Wizard.ReportError(e.Message);
				Wizard.GotoFinishPage();
			}
		}

		void LoadSystem()
		{
			CancelableOperation.Progress = nullProgress;
			Controller.IsConnected = false;
			CancelableOperation.Progress = Progress;
			Context.MainWindow.OpenOutputWindow();
			try
			{
				CancelableOperation.ExecuteInThread((SimpleCommunicationsContext oc) =>
					{
						if (Context.InBootMode)
						{
							__TextBox.AsyncAppendMessage(StringTable.StrControllerInBootLoaderMode + "\n");
						}

						Connection.Connect(Controller.ConnectionSettings, oc);

						// stop all programs and stop movement
						_preLoadFailed = false;
						if (!Context.InBootMode)
						{
							string errorMessage = string.Empty;
							if (!ExecuteStopProgramsAndMovement(ref errorMessage))
							{
								_preLoadFailed = true;
								ShowHideMessage(true, string.Format(StringTable.StrStopProgramsFailedWith, errorMessage),
									WizardPageBase.IconWarning, null);
								return;
							}
						}

						LoadSystemCore(oc);
					},
					new SimpleCommunicationsContext(), 0
				);
				// A failed halt ends the worker normally, so this flag, not an exception, decides
				// whether to show the warning and unlock navigation.
				if (!_preLoadFailed)
				{
					ShowHideMessage(true, StringTable.StrWarningNotToPowerOffControllerDuringStoreOperation,
						WizardPageBase.IconWarning, WizardPageBase.DefaultPromptText);
					_isReady = true;
				}
				NotifyPropertyChanged("NeedsConfirmation");
				NotifyPropertyChanged("CanMoveToNextPage");
				NotifyPropertyChanged("CanMoveToPrevPage");
			}
			catch (Exception e)
			{
				Context.GeneralError = e.Message;
				ShowHideMessage(true, e.Message, WizardPageBase.IconStop, null);
				if (e.GetType() != typeof(CancelableOperationException))
					Wizard.ReportError(e.Message);
				Wizard.GotoFinishPage();
			}
		}

		bool ExecuteStopProgramsAndMovement(ref string errorMessage)
		{
			errorMessage = string.Empty;
			__TextBox.AsyncAppendMessage(StringTable.MsgStopProgramsAndMovement___);
			Description = StringTable.MsgStopProgramsAndMovement___;
			TimeoutCommunicationsContext context = new TimeoutCommunicationsContext();
			// Runs in its own worker with a TimeoutCommunicationsContext so that, on a false
			// result, the error text can be read from context.Error.
			if (CancelableOperation.ExecuteWithResultInThread<TimeoutCommunicationsContext, bool>((TimeoutCommunicationsContext oc) =>
				{
					// stop program
					try
					{
                        Connection.WriteDataAndWaitForTerminator("\u001B0HALT\r", oc, new string[] { "\r\n>>" });
					}
					catch
					{
						if (!(LoadFirmwareWizard.CommandWithTimeout.Execute(Connection.CommandQueue, "HALT", CommandTimeoutMS, oc)))
							return false;
					}
					// stop motion
					if (!(LoadFirmwareWizard.CommandWithTimeout.Execute(Connection.CommandQueue, "RS", CommandTimeoutMS, oc)))
						return false;
                    Connection.WriteDataAndWaitForTerminator("\u001B0MPE(0)\r", oc, new string[] { "\r\n>>" });
					return true;
				}, context, 0
				)
			)
			{
				__TextBox.AsyncAppendMessage(StringTable.StrDone + "\n");
				return true;
			}
			else
			{
				__TextBox.AsyncAppendMessage(StringTable.StrFailed + "\n");
				errorMessage = context.Error.ErrorString;
				return false;
			}
		}

		bool ExecuteDeleteAllPrograms(ref string errorMessage)
		{
			errorMessage = string.Empty;
			__TextBox.AsyncAppendMessage(StringTable.MsgInitializingDirectory);
			Description = StringTable.MsgInitializingDirectory;
			try
			{
                TimeoutCommunicationsContext context = new TimeoutCommunicationsContext();
				if (CancelableOperation.ExecuteWithResultInThread<TimeoutCommunicationsContext, bool>((TimeoutCommunicationsContext oc) =>
					{
                        // NEW ALL uses NewAllTimeoutMS instead of CommandTimeoutMS.
                        return LoadFirmwareWizard.CommandWithTimeout.Execute(Connection.CommandQueue, "NEW ALL", NewAllTimeoutMS, oc);
					}, context, 0
					)
				)
				{
					__TextBox.AsyncAppendMessage(StringTable.StrDone + "\n");
					return true;
				}
				else
				{
                    if (context.Error != null)
                        errorMessage = context.Error.ErrorString;                    
					// A failure still counts as success in boot mode or when the context reports
					// an unknown command, logged as skipped; errorMessage keeps the error text
					// even then.
					if (Context.InBootMode || LoadFirmwareContext.IsUnknownCommand(context))
					{
						__TextBox.AsyncAppendMessage(StringTable.StrSkipped + "\n");
						return true;
					}
					else
					{
						__TextBox.AsyncAppendMessage(StringTable.StrFailed + "\n");
						return false;
					}
				}
			}
			catch (ApplicationException e)
			{
				__TextBox.AsyncAppendMessage(StringTable.StrFailed + "\n" + e.Message);
				errorMessage = e.Message;
				return false;
			}
		}
	}
}
