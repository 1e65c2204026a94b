/*
 * Runs cancelable operations while keeping the WPF controller thread responsive, and tracks the
 * communications context of each running operation in one shared observable collection. The thread
 * entry points go through ExecuteInThreadCore, which runs the work and, once the delay has passed,
 * shows the UI and pumps nested dispatcher frames on the controller thread. The UI-context entry
 * points go through ExecuteInUIContextCore. Adding and removing contexts drives the progress
 * indicator and the OperationsCollectionChanged event, and CancelAllOperations sets Cancel on
 * every registered context. After each run, a forced cancellation becomes a
 * CancelableOperationException; otherwise any captured exception is rethrown.
 */
using System;
using System.Collections.Generic; 
using System.Linq; 
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Sid.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    public static partial class CancelableOperation
    {
        /// <summary>
        /// Helper that shows the UI once an operation outlasts its delay; while null, the getter
        /// returns CancelableOperationDlg.Instance.
        /// </summary>
        private static IUIHelper                                _UIHelper;
        private static readonly object                          _instanceLock = new object();
 
        /// <summary>
        /// Contexts of the operations now running. Each Core method adds its context before the
        /// work and removes it in a finally block, always while holding the lock on this
        /// collection, so its change handler runs with that lock held.
        /// </summary>
        private static ObservableCollectionEx<ICommunicationsContext> _contexts = new ObservableCollectionEx<ICommunicationsContext>();
        /// <summary>
        /// Indicator set by the caller; while null, Progress returns the default dialog indicator,
        /// whose cancel action is CancelAllOperations.
        /// </summary>
        private static IProgressIndicator                              _progressIndicator;
        private static IProgressIndicator                              _defaultProgressIndicator;
        /// <summary>
        /// One-shot timer that is armed for 2000 ms when the last operation ends and stopped when a
        /// new one starts. It is created with no due time, so it fires only after Change arms it.
        /// </summary>
        private static Timer                                           _timerDelayedClearLog;
        private static Dispatcher                                      _dispatcherController;
        /// <summary>
        /// Environment.TickCount value from which UpdateUI may show the UI; -1 means no time is
        /// set, and it goes back to -1 once no operation remains.
        /// </summary>
        private static int                                             _timeToDisplayUI = -1;

        static CancelableOperation()
        {
            _contexts.CollectionChanged += OnOperationsCollectionChanged;

            _defaultProgressIndicator = new DialogProgressIndicator(CancelAllOperations);
            _timerDelayedClearLog = new Timer(OnDelayedClearLog);
            // Statics are per AppDomain, and each domain runs one application (a controller's App or AppSolution)
            // whose UI thread is the controller thread.
            _dispatcherController = Application.Current != null ? Application.Current.Dispatcher : Dispatcher.CurrentDispatcher;
        }

        public static IUIHelper UIHelper
        {
            get
            {
                lock (_instanceLock)
                    return _UIHelper ?? CancelableOperationDlg.Instance;
            }
            set
            {
                lock (_instanceLock)
                {
                    if (value == _UIHelper)
                        return;

                    // While any operation is running, a new helper is dropped without notice and
                    // the caller gets no error.
                    if (AnyOperationsInProgress)
                        return;

                    _UIHelper = value;
                }
            }
        }

        public static IProgressIndicator Progress
        {
            get
            {
                lock (_instanceLock)
                    return _progressIndicator ?? _defaultProgressIndicator;
            }
            set
            {
                lock (_instanceLock)
                    if (_progressIndicator != value)
                        _progressIndicator = value;
            }
        }

        public static bool DisplayReadyAtTheEnd { get; set; }

        public static event Action<bool> OperationsCollectionChanged;

        private static void OnOperationsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                // The collection already holds the new items at this point, so equal counts mean
                // it was empty before this Add; e.g. one context added to an empty collection
                // gives Count 1 and NewItems.Count 1.
                if (_contexts.Count == e.NewItems.Count) // First operation starting
                    Progress.ClearLog();

                // Cancels any clear still pending from the previous run, so the log of this run is
                // not wiped 2 s later.
                _timerDelayedClearLog.Change(Timeout.Infinite, Timeout.Infinite);
            }
            else if (_contexts.Count == 0)
            {
                // A change that leaves the collection empty ends the session: UI timing is reset,
                // OnDelayedClearLog clears the log 2 s later, and the indicator is hidden now.
                _timeToDisplayUI = -1;
                _timerDelayedClearLog.Change(2000, Timeout.Infinite);
                Progress.IsVisible = false;
                if (DisplayReadyAtTheEnd)
                    Progress.LogMessage(Localizable.StrReady);
            }

            var owc = OperationsCollectionChanged;

            // Handlers get true for an Add and false for any other action. They run on the thread
            // that changed the collection, while that thread still holds the lock.
            if (owc != null)
                owc(e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add);
        }

        public static event Action CancelAllEvent;

        private static void RaiseCancelAll()
        {
            var ca = CancelAllEvent;

            if (ca != null)
                ca();
        }

        /// <summary>
        /// Runs as a timer callback on a thread-pool thread, and only if no operation started
        /// within 2 s after the last one ended.
        /// </summary>
        private static void OnDelayedClearLog(Object state)
        {
            Progress.ClearLog();
            Progress.IsVisible = false;
        }

        /// <summary>
        /// Called after each run by both Core methods. A forced cancel takes precedence over any
        /// exception, which becomes the inner exception (null when the run ended normally).
        /// Otherwise a captured exception is rethrown through PreserveStack, and a clean run
        /// returns without throwing.
        /// </summary>
        private static void RaiseCancelableOperationExceptionIfNecessary(Exception exception, ICommunicationsContext context)
        {
            if (context.CancelReasons.IsForced())
            {
                context.Cancel = false; // We already converted context.Cancel into CancelableOperationException
                throw new CancelableOperationException(exception);
            }

            if (exception != null)
                throw exception.PreserveStack();
        }

        /// <summary>
        /// Blocks the caller until operation ends, with context registered the whole time. If the
        /// caller is not the controller thread, the operation runs on the caller and a waiter is
        /// posted to the controller dispatcher. If the caller is the controller thread, the
        /// operation goes to a background delegate and the caller itself waits and pumps frames.
        /// </summary>
        private static void ExecuteInThreadCore(Action operation, ICommunicationsContext context, int delayUIforMS)
        {
            // exception holds a failure on the calling side, including one thrown by operation in
            // the first branch; exceptionWorker holds a failure from the background delegate.
            Exception exception = null;
            Exception exceptionWorker = null;

            try
            {
                // Timeout.Infinite is -1, so an infinite delay gives -1; otherwise, e.g.,
                // TickCount 5000 with a delay of 100 gives 5100.
                var enableAtTickCount = delayUIforMS == Timeout.Infinite ? Timeout.Infinite : Environment.TickCount + delayUIforMS;
                if (enableAtTickCount < _timeToDisplayUI)
                    _timeToDisplayUI = enableAtTickCount;

                // startEvent holds the background delegate back until the caller signals it.
                // finishEvent is manual-reset, so every later WaitOne sees that the work is done.
                var startEvent = new AutoResetEvent(false);
                var finishEvent = new ManualResetEvent(false);

                // Dispatcher.FromThread returns null for a thread without a dispatcher, so pool
                // threads also take the first branch.
                var dispatcher = Dispatcher.FromThread(Thread.CurrentThread);

                if (dispatcher != _dispatcherController)
                {
                    // Waiter run on the controller thread: it blocks for up to delayUIforMS
                    // waiting for the work. If the work is still running, it shows the UI and
                    // keeps the controller's message loop going until finishEvent is set.
                    _dispatcherController.BeginInvoke((Action)
                        (() =>
                        {
                            if (!finishEvent.WaitOne(delayUIforMS))
                            {
                                UIHelper.ShowUIAndContinue();

                                var df = new DispatcherFrame();

                                // Each pass queues a ContextIdle item that stops the frame, so
                                // PushFrame first runs all queued work of higher priority, such as
                                // input and rendering, and then returns. The loop checks
                                // finishEvent again every 10 ms.
                                while (!finishEvent.WaitOne(10))
                                {
                                    _dispatcherController.BeginInvoke((Action)(() => df.Continue = false), DispatcherPriority.ContextIdle);
                                    Dispatcher.PushFrame(df);
                                    df.Continue = true;
                                }

                                // One last pump after finishEvent is set lets UI work queued
                                // during the final pass run before the waiter returns.
                                _dispatcherController.BeginInvoke((Action)(() => df.Continue = false), DispatcherPriority.ContextIdle);
                                Dispatcher.PushFrame(df);
                            }
                        })
                    );

                    try
                    {
                        lock (_contexts)
                            _contexts.Add(context);

                        // Runs on the calling thread. An exception from it reaches the outer catch
                        // after the finally below has unregistered the context and released the
                        // waiter.
                        operation();
                    }
                    finally
                    {
                        lock (_contexts)
                            _contexts.Remove(context);

                        finishEvent.Set();
                    }

                    // Returning still runs the outer finally, which throws for a forced cancel or
                    // a captured exception.
                    return;
                }
                else
                    new Action(() =>
                    {
                        try
                        {
                            // The background thread takes the controller thread's cultures, so its
                            // formatting and localized strings match those of the UI.
                            Thread.CurrentThread.CurrentCulture = _dispatcherController.Thread.CurrentCulture;
                            Thread.CurrentThread.CurrentUICulture = _dispatcherController.Thread.CurrentUICulture;

                            lock (_contexts)
                                _contexts.Add(context);

                            // Waits until the caller sets startEvent after queuing this delegate.
                            startEvent.WaitOne();

                            operation();
                        }
                        catch (Exception ex)
                        {
                            // An exception on the background delegate is stored here and raised on
                            // the caller's thread in the outer finally.
                            exceptionWorker = ex;
                        }
                        finally
                        {
                            lock (_contexts)
                                _contexts.Remove(context);

                            finishEvent.Set();
                        }
                    }).BeginInvoke(null, null);

                // Lets the queued delegate go past its startEvent wait.
                startEvent.Set();

                // Here the caller is the controller thread itself. It waits and pumps nested
                // frames the same way the posted waiter does, so its window keeps handling
                // messages while the background delegate works.
                if (!finishEvent.WaitOne(delayUIforMS))
                {
                    UIHelper.ShowUIAndContinue();

                    var df = new DispatcherFrame();

                    while (!finishEvent.WaitOne(10))
                    {
                        _dispatcherController.BeginInvoke((Action)(() => df.Continue = false), DispatcherPriority.ContextIdle);
                        Dispatcher.PushFrame(df);
                        df.Continue = true;
                    }

                    _dispatcherController.BeginInvoke((Action)(() => df.Continue = false), DispatcherPriority.ContextIdle);
                    Dispatcher.PushFrame(df);
                }
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            finally
            {
                if (exception != null)
                {
                    // When both sides failed, the caller's exception is raised, with the worker's
                    // exception attached under the CancellerWorkerException key.
                    if (exceptionWorker != null)
                        exception.Data["CancellerWorkerException"] = exceptionWorker;

                    RaiseCancelableOperationExceptionIfNecessary(exception, context);
                }
                else if (exceptionWorker != null)
                    RaiseCancelableOperationExceptionIfNecessary(exceptionWorker, context);
                else
                    RaiseCancelableOperationExceptionIfNecessary(null, context);
            }
        }

        /// <summary>
        /// Registers a new UICancelableOperationContext and runs the operation through the
        /// controller dispatcher's ExecuteInUIContext. The context is unregistered in finally, and
        /// the outcome is raised afterwards.
        /// </summary>
        private static void ExecuteInUIContextCore(Action<UICancelableOperationContext> operation, int delayUIforMS)
        {
            var oc = new UICancelableOperationContext();
            Exception exception = null;

            try
            {
                var enableAtTickCount = delayUIforMS == Timeout.Infinite ? Timeout.Infinite : Environment.TickCount + delayUIforMS;
                // Unlike the thread path, this keeps the later tick count. With a stored 5100,
                // TickCount 5000 and a delay of 300, it becomes 5300.
                if (_timeToDisplayUI == -1 || _timeToDisplayUI < enableAtTickCount)
                    _timeToDisplayUI = enableAtTickCount;

                lock (_contexts)
                    _contexts.Add(oc);

                _dispatcherController.ExecuteInUIContext(() => operation(oc));
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            finally
            {
                lock (_contexts)
                    _contexts.Remove(oc);
            }

            RaiseCancelableOperationExceptionIfNecessary(exception, oc);
        }

        public static void UpdateUI()
        {
            // Acts only once a Core method has stored a time and that time has passed; while -1 is
            // stored it returns at once.
            if (_timeToDisplayUI != -1 && _timeToDisplayUI <= Environment.TickCount)
            {
                UIHelper.ShowUIAndContinue();

                var df = new DispatcherFrame();

                // Pumps one nested frame: the ContextIdle item ends it after all queued work of
                // higher priority has run.
                _dispatcherController.BeginInvoke(DispatcherPriority.ContextIdle, (Action)(() => df.Continue = false));
                Dispatcher.PushFrame(df);
            }
        }

        public static bool AnyOperationsInProgress
        {
            get
            {
                lock (_contexts)
                    return _contexts.Count > 0;
            }
        }

        /// <summary>
        /// Only requests cancellation by setting Cancel and does not wait for operations to stop.
        /// CancelAllEvent is raised after the lock is released.
        /// </summary>
        public static void CancelAllOperations()
        {
            lock (_contexts)
                foreach (var operation in _contexts)
                    operation.Cancel = true;

            RaiseCancelAll();
        }

        /// <summary>
        /// Returns false when nothing is running, or when everything ended while the dialog was
        /// open. Otherwise it cancels all operations on Yes and returns whether any are still
        /// registered. That can be true right after cancelling, because a context stays registered
        /// until its work returns.
        /// </summary>
        public static bool DisplayMessageIfAnyOperationsInProgress(Window owner, string customMessage = null)
        {
            if (AnyOperationsInProgress)
            {
                var tbContent = new TextBlock() { Text = customMessage ?? Localizable.StrAskCancelAllOperations };

                Window wnd = null;
                // Closes the dialog when the owner window becomes hidden while the dialog is open.
                var ownersVisibilityChangedHandler = new DependencyPropertyChangedEventHandler(
                  (_, __) =>
                  {
                      if (!owner.IsVisible)
                        if (wnd != null)
                          wnd.Close();
                  }
                );

                // The dialog's Window can be found only once the content has loaded, so the owner
                // handler is attached here and detached again on Unloaded.
                tbContent.Loaded += (_, __) =>
                {
                    wnd = tbContent.FindLogicalParent<Window>();

                    owner.IsVisibleChanged += ownersVisibilityChangedHandler;
                };
                tbContent.Unloaded += (_, __) =>
                {
                    owner.IsVisibleChanged -= ownersVisibilityChangedHandler;
                };

                var res = MPMessageBox.Show(MPMessageBox.Outlook.Warning, owner, Localizable.StrCancelPendingOperation, tbContent, TaskDialogButton.Yes, TaskDialogResult.None);

                if (AnyOperationsInProgress)
                {
                    if (res == TaskDialogResult.Yes)
                        CancelAllOperations();

                    return AnyOperationsInProgress;
                }
            }

            return false;
        }

        /// <summary>
        /// Context for UI-context operations; OperationCanceled reads and writes the inherited
        /// Cancel flag.
        /// </summary>
        public sealed class UICancelableOperationContext : SimpleCommunicationsContext
        {
            /// <summary>The progress indicator the operation reports to.</summary>
            public IProgressIndicator Progress
            {
                get { return CancelableOperation.Progress; }
            }

            public bool OperationCanceled
            {
                get { return Cancel; }
                set { Cancel = value; }
            }
        }

        /// <summary>
        /// Its only member; the ExecuteInUIContext overload that takes it ignores the value.
        /// </summary>
        public enum UICancelableOperationOption
        {
            Default
        }

        /// <summary>
        /// Waits for the given time while the UI stays responsive; true when the context was
        /// cancelled meanwhile.
        /// </summary>
        public static bool Sleep(string reason, ICommunicationsContext context, int milliseconds)
        {
            // In the default unchecked context, the sum and the difference wrap, so end -
            // TickCount stays correct when TickCount crosses int.MaxValue. For example, 50 ms
            // gives about five passes of 10 ms.
            int end = Environment.TickCount + milliseconds;
            while (end - Environment.TickCount > 0 && (context == null || !context.Cancel))
            {
                UpdateUI();
                Thread.Sleep(10);
            }
            return context != null && context.Cancel;
        }

        /// <summary>
        /// With the default delay, the UI appears only if the work takes longer than 100 ms.
        /// </summary>
        public static void ExecuteInThread<TCancelableOperationContext>(Action<TCancelableOperationContext> operation, TCancelableOperationContext context, int delayUIforMS = 100) where TCancelableOperationContext : ICommunicationsContext
        {
            ExecuteInThreadCore(() => operation(context), context, delayUIforMS);
        }

        /// <summary>Runs the operation in a thread with a new context of the given type.</summary>
        public static void ExecuteInThread<TCancelableOperationContext>(Action<TCancelableOperationContext> operation, int delayUIforMS = 100) where TCancelableOperationContext : ICommunicationsContext, new()
        {
            ExecuteInThread(operation, new TCancelableOperationContext(), delayUIforMS);
        }

        /// <summary>
        /// The closure captures the result, which is returned only when the run ends with no forced
        /// cancel and no exception, because otherwise the Core method throws.
        /// </summary>
        public static TRes ExecuteWithResultInThread<TCancelableOperationContext, TRes>(Func<TCancelableOperationContext, TRes> operation, TCancelableOperationContext context, int delayUIforMS = 100) where TCancelableOperationContext : ICommunicationsContext
        {
            TRes res = default(TRes);

            ExecuteInThreadCore(() => res = operation(context), context, delayUIforMS);

            return res;
        }

        public static void ExecuteInUIContext(Action<UICancelableOperationContext> operation, UICancelableOperationOption option)
        {
            ExecuteInUIContext(operation);
        }

        public static void ExecuteInUIContext(Action<UICancelableOperationContext> operation, int delayUIforMS = 100)
        {
            ExecuteInUIContextCore(oc => operation(oc), delayUIforMS);
        }

        public static TRes ExecuteWithResultInUIContext<TRes>(Func<UICancelableOperationContext, TRes> operation, int delayUIforMS = 100)
        {
            TRes res = default(TRes);

            ExecuteInUIContextCore(oc => res = operation(oc), delayUIforMS);

            return res;
        }

        /// <summary>
        /// ShowUIAndContinue is called when an operation outlasts its delay, before the nested
        /// pumping starts, and by UpdateUI each time it finds that the display time has passed.
        /// </summary>
        public interface IUIHelper
        {
            void ShowUIAndContinue();
        }
    }
}
