/*
 * A work queue: producers call scheduleWorkItem or scheduleWorkItems from any thread, and one
 * thread runs sample. sample takes items one at a time in FIFO order and calls their process
 * method. The queue is guarded by a lock on itself, and an AutoResetEvent wakes the consumer;
 * shutdown sets a flag that ends the loop. The item classes bind a form delegate to its arguments
 * so the call can run later on the consumer thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Jalvador.HMI.Support;

namespace Jalvador.HMIClient
{
    public class HMIWorkQueueProcessor
    {
        private Queue<IHMIWorkQueueItem> m_WorkItems;
        private AutoResetEvent m_Waiting;

        private volatile bool m_Shutdown;
        public volatile bool m_Running;

        public HMIWorkQueueProcessor()
        {
            m_WorkItems = new Queue<IHMIWorkQueueItem>();
            m_Waiting = new AutoResetEvent(false);
        }

        /// <summary>
        /// The current item finishes first; items still queued are not processed.
        /// </summary>
        public void shutdown()
        {
            m_Shutdown = true;
            m_Waiting.Set();
        }

        /// <summary>
        /// Blocks the calling thread until shutdown; m_Running is true while the loop runs.
        /// </summary>
        public void sample()
        {
            m_Running = true;

            while (!m_Shutdown)
            {
                try
                {
                    IHMIWorkQueueItem workItem = null;
                    lock (m_WorkItems)
                    {
                        if (m_WorkItems.Count > 0)
                        {
                            workItem = m_WorkItems.Dequeue();
                        }
                    }
                    if (workItem != null)
                    {
                        // Runs outside the lock so producers can enqueue while an item works. An
                        // exception is logged and the loop moves on to the next item.
                        workItem.process();
                    }
                    else
                    {
                        //Theory of operation.  Wait for one of two things.
                        //1. Wait for new jobs to be queued -OR-
                        //2. Check to see if the service is shutting down.
                        while (!m_Shutdown)
                        {
                            // Waits in 100 ms slices so a shutdown is noticed even without a
                            // signal. A signal that came while an item was running stays set, so
                            // the next wait returns at once.
                            if (m_Waiting.WaitOne(100, false))
                                break;
                        }
                    }
                }
                catch (System.Exception e)
                {
                    JalvadorLogger.WriteLine("Error in work item {0}", e.Message);
                }
            }
            m_Running = false;
        }

        public void scheduleWorkItem(IHMIWorkQueueItem z_Item)
        {
            lock (m_WorkItems)
            {
                m_WorkItems.Enqueue(z_Item);
            }
            // Set after the enqueue, so a woken consumer always finds the item.
            m_Waiting.Set();
        }

        /// <summary>
        /// The whole list is enqueued under one lock, in list order, with a single wake-up. An
        /// empty list still wakes the consumer, which finds nothing and waits again.
        /// </summary>
        public void scheduleWorkItems(List<IHMIWorkQueueItem> z_Items)
        {
            lock (m_WorkItems)
            {
                foreach (IHMIWorkQueueItem z_Item in z_Items)
                {
                    m_WorkItems.Enqueue(z_Item);
                }
            }
            m_Waiting.Set();
            
        }
    }

    public class StandardHMIWorkQueueItem : IHMIWorkQueueItem
    {
        private FormDelegate m_FormDelegate;
        public StandardHMIWorkQueueItem(FormDelegate z_FormDelegate)
        {
            m_FormDelegate = z_FormDelegate;
        }

        #region IHMIWorkQueueItem Members

        public void process()
        {
            m_FormDelegate();
        }

        #endregion
    }

    public class StringParamHMIWorkQueueItem : IHMIWorkQueueItem
    {
        private FormStringDelegate m_FormDelegate;
        private String m_Arg;
        public StringParamHMIWorkQueueItem(FormStringDelegate z_FormDelegate, String z_Arg)
        {
            m_FormDelegate = z_FormDelegate;
            m_Arg = z_Arg;
        }

        #region IHMIWorkQueueItem Members

        public void process()
        {
            m_FormDelegate(m_Arg);
        }

        #endregion
    }

    /// <summary>
    /// Carries a string and a UInt32 to its delegate; ARCallback uses it for a file name and its
    /// size.
    /// </summary>
    public class StringIntParamHMIWorkQueueItem : IHMIWorkQueueItem
    {
        private FormStringUIntDelegate m_FormDelegate;
        private String m_Arg;
        private UInt32 m_Arg2;
        public StringIntParamHMIWorkQueueItem(FormStringUIntDelegate z_FormDelegate, String z_Arg, UInt32 z_Arg2)
        {
            m_FormDelegate = z_FormDelegate;
            m_Arg = z_Arg;
            m_Arg2 = z_Arg2;
        }

        #region IHMIWorkQueueItem Members

        public void process()
        {
            m_FormDelegate(m_Arg, m_Arg2);
        }

        #endregion
    }

    public class IntParamHMIWorkQueueItem : IHMIWorkQueueItem
    {
        private FormIntDelegate m_FormDelegate;
        private UInt32 m_Arg;
        public IntParamHMIWorkQueueItem(FormIntDelegate z_FormDelegate, UInt32 z_Arg)
        {
            m_FormDelegate = z_FormDelegate;
            m_Arg = z_Arg;
        }

        #region IHMIWorkQueueItem Members

        public void process()
        {
            m_FormDelegate(m_Arg);
        }

        #endregion
    }
}
