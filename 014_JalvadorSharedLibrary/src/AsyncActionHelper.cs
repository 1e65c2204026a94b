using System;
using System.Collections.Generic;
using System.Threading;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>Priorities of AsyncActionHelper actions: a full update runs before a partial one.</summary>
    public enum AsyncActionPriority
    {
        None = -1,
        High = 0
    }

    /// <summary>
    /// Runs queued controller actions on a worker thread of its own, higher priority first and in order
    /// within one priority. Each action gets a communications context that Stop cancels. AddAction
    /// returns a handle that is set once the action has run (or has been dropped).
    /// </summary>
    public class AsyncActionHelper
    {
        public delegate void CancelableAction(ICommunicationsContext context);
        public delegate void CancelableAction<T>(ICommunicationsContext context, T arg);
        public delegate void CancelableAction<T1, T2>(ICommunicationsContext context, T1 arg1, T2 arg2);
        public delegate void CancelableAction<T1, T2, T3>(ICommunicationsContext context, T1 arg1, T2 arg2, T3 arg3);
        public delegate void CancelableAction<T1, T2, T3, T4>(ICommunicationsContext context, T1 arg1, T2 arg2, T3 arg3, T4 arg4);

        public enum UpdatePriority
        {
            LowLatency = -1,
            StandardPriority = 0
        }

        private class Entry
        {
            public Delegate Key;
            public object[] Args;
            public Action<ICommunicationsContext> Run;
            public int Priority;
            public ManualResetEvent Done = new ManualResetEvent(false);
        }

        private readonly object _lock = new object();
        private readonly List<Entry> _actions = new List<Entry>();
        private Thread _thread;
        private bool _stopRequested;
        private bool _running;
        private SimpleCommunicationsContext _context;

        /// <summary>True while an action runs or waits to run.</summary>
        public bool IsBusy
        {
            get
            {
                lock (_lock)
                    return _running || _actions.Count > 0;
            }
        }

        public WaitHandle AddAction(CancelableAction action, int priority = 0)
        {
            return Add(action, new object[0], context => action(context), priority);
        }

        public WaitHandle AddAction(CancelableAction action, UpdatePriority priority)
        {
            return AddAction(action, (int)priority);
        }

        public WaitHandle AddAction<T>(CancelableAction<T> action, T arg, int priority = 0)
        {
            return Add(action, new object[] { arg }, context => action(context, arg), priority);
        }

        public WaitHandle AddAction<T1, T2>(CancelableAction<T1, T2> action, T1 arg1, T2 arg2, int priority = 0)
        {
            return Add(action, new object[] { arg1, arg2 }, context => action(context, arg1, arg2), priority);
        }

        public WaitHandle AddAction<T1, T2, T3>(CancelableAction<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3, int priority = 0)
        {
            return Add(action, new object[] { arg1, arg2, arg3 }, context => action(context, arg1, arg2, arg3), priority);
        }

        public WaitHandle AddAction<T1, T2, T3, T4>(CancelableAction<T1, T2, T3, T4> action, T1 arg1, T2 arg2, T3 arg3, T4 arg4, int priority = 0)
        {
            return Add(action, new object[] { arg1, arg2, arg3, arg4 }, context => action(context, arg1, arg2, arg3, arg4), priority);
        }

        /// <summary>
        /// The same action with the same arguments is queued once: a repeat while it still waits gets the
        /// waiting entry's handle and, if higher, raises its priority.
        /// </summary>
        private WaitHandle Add(Delegate key, object[] args, Action<ICommunicationsContext> run, int priority)
        {
            lock (_lock)
            {
                foreach (Entry queued in _actions)
                {
                    if (queued.Key.Equals(key) && SameArgs(queued.Args, args))
                    {
                        if (priority > queued.Priority)
                        {
                            _actions.Remove(queued);
                            queued.Priority = priority;
                            Insert(queued);
                        }
                        return queued.Done;
                    }
                }
                Entry entry = new Entry { Key = key, Args = args, Run = run, Priority = priority };
                Insert(entry);
                Monitor.PulseAll(_lock);
                return entry.Done;
            }
        }

        private void Insert(Entry entry)
        {
            int index = _actions.FindIndex(e => e.Priority < entry.Priority);
            if (index < 0)
                _actions.Add(entry);
            else
                _actions.Insert(index, entry);
        }

        private static bool SameArgs(object[] a, object[] b)
        {
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
                if (!Equals(a[i], b[i]))
                    return false;
            return true;
        }

        /// <summary>Drops every action that has not started yet.</summary>
        public void ClearActionList()
        {
            lock (_lock)
            {
                foreach (Entry entry in _actions)
                    entry.Done.Set();
                _actions.Clear();
            }
        }

        /// <summary>Starts the worker thread; queued actions run from now on.</summary>
        public void Start()
        {
            lock (_lock)
            {
                _stopRequested = false;
                if (_thread != null)
                    return;
                _thread = new Thread(Run) { IsBackground = true, Name = "AsyncActionHelper" };
                _thread.Start();
            }
        }

        /// <summary>
        /// Cancels the running action's context and ends the worker thread after it; actions not yet
        /// started stay queued for the next Start.
        /// </summary>
        public void Stop()
        {
            Thread thread;
            lock (_lock)
            {
                _stopRequested = true;
                if (_context != null)
                    _context.Cancel = true;
                thread = _thread;
                Monitor.PulseAll(_lock);
            }
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join();
        }

        private void Run()
        {
            while (true)
            {
                Entry entry;
                lock (_lock)
                {
                    while (!_stopRequested && _actions.Count == 0)
                        Monitor.Wait(_lock);
                    if (_stopRequested)
                    {
                        _thread = null;
                        return;
                    }
                    entry = _actions[0];
                    _actions.RemoveAt(0);
                    _running = true;
                    _context = new SimpleCommunicationsContext();
                }
                try
                {
                    entry.Run(_context);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message);
                }
                finally
                {
                    lock (_lock)
                    {
                        _running = false;
                        _context = null;
                    }
                    entry.Done.Set();
                }
            }
        }
    }
}
