using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Interop;

namespace Jalvador.SharedLibrary {
	/// <summary>
	/// Interaction logic for CancelableOperationDlg.xaml
	/// This implementation supports modelessness by using modality blockers.
	/// http://www.codeproject.com/Articles/24081/WPF-A-Modeless-Dialog-Box-Problem-and-Solution
	/// Some AVs were reported on log off/shutdown, probably caused by WM_CLOSE being sent to this windows.
	/// This hasn't been verified, but *is* handled now.
	/// </summary>
	public partial class CancelableOperationDlg : Window, CancelableOperation.IUIHelper {
		static Object _instanceLock = new Object();
		static CancelableOperationDlg _instance;
		DispatcherTimer _dtNoMoreOperations;
		WindowExtensions.ModalityControl _modalityControl;
		IntPtr _handle;
		private bool _isHiding;
		WeakReference _oldFocusedWnd;

		void EnterModal() {
			_modalityControl.EnterModal(_handle);
			if (!WindowExtensions.IsWindowEnabled(_handle))
				WindowExtensions.EnableWindow(_handle, true);
			WindowExtensions.SetWindowPos(_handle, WindowExtensions.HWND_TOP, 0, 0, 0, 0, WindowExtensions.SetWindowPosFlags.IgnoreMove | WindowExtensions.SetWindowPosFlags.IgnoreResize);
		}

		void ExitModal() {
			_modalityControl.ExitModal();
		}

		/// <summary>
		/// Runs on the dispatcher thread via Instance. Any exception is logged and swallowed, so a
		/// half-built dialog can still be handed out as the instance.
		/// </summary>
		private CancelableOperationDlg() {
			try {
				// _modalityControl has to be created on the thread the dialog is created on.
				_modalityControl = new WindowExtensions.ModalityControl(Kernel32.GetCurrentThreadId());
				// This is so that we can reliably restore keyboard focus to the control that has it now. After ShowUIAndContinue gets called,
				// the current window (Owner) may or may not actually be shown, so we save the currently focused one.
				// There is no other easy way to ensure focus doesn't end up crawling onto this window so we have to do this.
				LostKeyboardFocus += (o, e) => {
					if (!_isHiding)
						RememberFocusedWindow(e.NewFocus as DependencyObject);
				};
				// Don't put too much in Owner by default, so that dialogs don't get too large for no reason and because Owner is sometimes null
				// (Like in C#). Owner can still get set to whatever.
				Owner = Application.Current.MainWindow;
				IsVisibleChanged += (o, e) => {
					if (IsVisible) {
						_handle = new WindowInteropHelper(this).Handle;
						EnterModal();
					} else {
						ExitModal();
						_handle = IntPtr.Zero;
						if (_oldFocusedWnd != null && _oldFocusedWnd.IsAlive) {
#pragma warning disable 252
							// ReSharper disable CheckForReferenceEqualityInstead.1
							var w = _oldFocusedWnd.Target as Window;
							// ReSharper restore CheckForReferenceEqualityInstead.1
							if ((object)w != null)	// If won't compile: http://stackoverflow.com/questions/3725833/overloaded-method-resolution-with-anonymous-delegates-or-lambda-expressions. Will probably be fixed in .NET 5.
								w.Focus();
#pragma warning restore 252
						}
					}
				};

				_dtNoMoreOperations = new DispatcherTimer();
				_dtNoMoreOperations.Interval = TimeSpan.FromMilliseconds(500);
				_dtNoMoreOperations.Tick += OnTimerNoMoreOperations;

				CancelableOperation.OperationsCollectionChanged += OnOperationsCollectionChanged;

				MaxHeight = SystemParameters.PrimaryScreenHeight/3;
				Closing += (o, e) => {
					// The window is never really closed this way: Closing is always canceled and
					// the dialog is hidden later instead, so the same instance survives repeated
					// runs.
					e.Cancel = true;
					if (!IsVisible)
						return;
					// Only do this when the window is still visible.
					Dispatcher.BeginInvoke((Action)(() => {
						// CancelableOperation.Progress.IsCanceled may also show a message box, but it's not a big issue for now.
						// Something on the Closing event ends up closing our window with an empty result, followed then by any dialogs confirming
						// the operation was canceled, so we can't know for a fact inside IsCanceled that the window is actually being closed (or the user or app attempted it).
						if (!IsVisible)	// Shouldn't fuzz with things that may no longer exist if this got Close()d, which may happen when you put a BP on this below.
							return;
						// If operations are still running, the user is told and the dialog stays
						// up.
						if (CancelableOperation.DisplayMessageIfAnyOperationsInProgress(this))
							return;
						try {
							// Set before Hide() so the focus loss caused by hiding doesn't
							// overwrite the remembered window.
							_isHiding = true;
							Hide();
							Window owner = Owner;
							if (_oldFocusedWnd != null && _oldFocusedWnd.IsAlive) {
								var wnd = _oldFocusedWnd.Target as Window;	// Prefer visible windows.
								if (wnd.IsVisible)
									owner = wnd;
							}
							// Focus goes back to the remembered window only if it is still
							// visible, otherwise to Owner.
							if (owner != null)
								owner.Focus();
							// Unsubscribed and cleared here so the next ShowUIAndContinue starts
							// with an empty log and a single handler.
							CancelableOperation.Progress.MessageLogged -= OnMessageLogged;
							__Log.Clear();
							__Log.MinWidth = 0;
							// Clear MinWidth for WindowSize.automatic.
							__Log.ClearValue(FrameworkElement.MinWidthProperty);
						} finally {
							_isHiding = false;
							_oldFocusedWnd = null;
						}
					}));
				};
				// CancelableOperation singleton persists between runs, while this, instance-per-run object doesn't.
				Closed += (o, e) => {
					// Cleared under the same lock as Instance, so the next caller creates a fresh
					// dialog.
					lock (_instanceLock) {
						_instance = null;
						// Don't keep a reference to us if we get Close()d.
						CancelableOperation.OperationsCollectionChanged -= OnOperationsCollectionChanged;
					}
				};
				InitializeComponent();
			} catch (Exception ex) {
				Logger.LogExceptionWithInput(ex, "CancelableOperationDlg.CancelableOperationDlg:");
			}
		}

		void OnOperationsCollectionChanged(bool operationAdded) {
			// Ignores changes while another helper is registered as the UI helper.
			if (!ReferenceEquals(CancelableOperation.UIHelper, this))
				return;
			// The modality blockers only apply while the window has a handle, that is, while it is
			// visible.
			if (_handle != IntPtr.Zero) {
				if (operationAdded)
					EnterModal();
				else
					ExitModal();
			}
			// The dialog closes 500 ms after the last operation ends; the timer rechecks, so an
			// operation started in between keeps it open.
			_dtNoMoreOperations.IsEnabled = !operationAdded  && !CancelableOperation.AnyOperationsInProgress;
		}

		void OnMessageLogged(string message) {
			__Log.AsyncAppendMessage(AppendNLIfNeeded(message));
		}

		static string AppendNLIfNeeded(string message) {
			// Example: "Done" becomes "Done\n", while "Done\n" is left as is.
			return message.EndsWith("\n") ? message : message + "\n";
		}

		void OnTimerNoMoreOperations(Object obj, EventArgs args) {
			_dtNoMoreOperations.IsEnabled = false;
			if (CancelableOperation.AnyOperationsInProgress)
				return;
			Close();
		}

		#region ICancelableOperationUI members
		public static CancelableOperation.IUIHelper Instance {
			get {
				lock (_instanceLock) {
					// Double creation is prevented by holding the lock across the Invoke. A thread
					// that holds this lock while the UI thread waits on it would deadlock.
					if (_instance == null) {
						var d = Application.Current.Dispatcher;		// Store this here because Application.Current will become null later if the app is closing.
																	// Create it on the main thread.
						if (Thread.CurrentThread == d.Thread)
							_instance = new CancelableOperationDlg();
						else {
							d.Invoke((Action)(() => _instance = new CancelableOperationDlg()));
						}
					}
					return _instance;
				}
			}
		}

		/// <summary>
		/// Already visible: only brought to the top, without touching the focus record or the log.
		/// </summary>
		void CancelableOperation.IUIHelper.ShowUIAndContinue() {
			this.ExecuteInUIContext(() => {
				if (IsVisible) {
					WindowExtensions.SetWindowPos(_handle, WindowExtensions.HWND_TOP, 0, 0, 0, 0, WindowExtensions.SetWindowPosFlags.IgnoreMove | WindowExtensions.SetWindowPosFlags.IgnoreResize);
					return;
				}
				RememberFocusedWindow(Keyboard.FocusedElement as DependencyObject);
				Show();
				// Show the progress log. This must be done in the end because in some cases in OnMessageLogged above, assert
				// next time we add a log message after this that _dlg.IsVisible was false (which it is right now if it doesn't
				// get shown yet, because Show() doesn't happen synchronously AFAIK).
				var cop = CancelableOperation.Progress;
				// Removed before adding so repeated calls never subscribe twice.
				cop.MessageLogged -= OnMessageLogged;
				cop.MessageLogged += OnMessageLogged;
				// Replays messages logged before the dialog was shown; later ones arrive through
				// OnMessageLogged.
				foreach (var message in cop.MessageLog)
					__Log.AppendMessage(AppendNLIfNeeded(message));
			});
		}
		#endregion

		void RememberFocusedWindow(DependencyObject d) {
			if (d != null) {
				var w = Window.GetWindow(d);
				// ReSharper disable CheckForReferenceEqualityInstead.1
				if (w != null && (object)w != this)
					_oldFocusedWnd = new WeakReference(w);
				// ReSharper restore CheckForReferenceEqualityInstead.1
			}
		}
	}
}
