/*
 * Counts nested update locks: each GetLock call raises a shared counter on the helper and returns
 * a disposable whose Dispose lowers it again, so IsLocked stays true while any handed-out lock is
 * undisposed. MultiLock bundles several such disposables so that one Dispose releases them all.
 */
using System;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public class UpdateLockHelper
    {
        private int _lockCount = 0;

        public int LockCount { get { return _lockCount; } }

        public bool IsLocked { get { return _lockCount > 0; } }

        public IDisposable GetLock()
        {
            return new Locker(this);
        }

        private class Locker : IDisposable
        {
            UpdateLockHelper _lockHelper = null;

            public Locker(UpdateLockHelper lockHelper)
            {
                _lockHelper = lockHelper;
                _lockHelper._lockCount++;
            }

            /// <summary>
            /// If a lock is never disposed, its decrement waits for the finalizer, so IsLocked can
            /// stay true until garbage collection.
            /// </summary>
            ~Locker() { Dispose(); }

            public void Dispose()
            {
                // Clearing the reference makes repeated Dispose calls, including the finalizer's,
                // decrement only once.
                if (_lockHelper != null)
                {
                    _lockHelper._lockCount--;
                    _lockHelper = null;
                }
            }
        }

        public class MultiLock : IDisposable
        {
            IEnumerable<IDisposable> _childLocks;

            public MultiLock(params IDisposable[] childLocks) : this((IEnumerable<IDisposable>)childLocks) {
            }

            public MultiLock(IEnumerable<IDisposable> childLocks)
            {
                if (childLocks == null)
                    throw new ArgumentNullException("childLocks");
                _childLocks = childLocks;
            }

            ~MultiLock()
            {
                Dispose();
            }

            public void Dispose()
            {
                // Null children are skipped, and clearing the field makes later calls do nothing;
                // a lazy sequence is enumerated only here, at dispose time.
                if (_childLocks != null)
                {
                    foreach(IDisposable lck in _childLocks)
                    {
                        if (lck != null)
                            lck.Dispose();
                    }
                    _childLocks = null;
                }
            }
        }
    }
}
