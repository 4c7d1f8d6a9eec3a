/*
 * Wraps a List<T> behind a ReaderWriterLockSlim. Queries (IndexOf, the indexer get, Contains,
 * CopyTo, Count and enumeration) take the shared read lock and can run together. Changes (Insert,
 * RemoveAt, the indexer set, Add, Clear and Remove) take the exclusive write lock. Each member
 * wraps exactly one List call, so a compound sequence such as IndexOf followed by RemoveAt is not
 * atomic, and the index can go stale in between. The explicit interface members forward to the
 * public ones, so the locking lives in one place. Deriving from MarshalByRefObject means callers
 * across application domain boundaries get a proxy to this instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Telsarel.Libraries.Collections
{
    public class ConcurrentList<T> : MarshalByRefObject, IList<T>
    {

        /// <summary>
        /// A ReaderWriterLockSlim created this way does not allow recursion. A member that holds
        /// the lock must never call another locking member, or LockRecursionException is thrown.
        /// </summary>
        readonly ReaderWriterLockSlim _sync = new ReaderWriterLockSlim();
        readonly List<T> _list = new List<T>();

        public int IndexOf(T item)
        {
            // Entering inside try means the finally runs even if EnterReadLock throws. The
            // IsReadLockHeld check skips ExitReadLock when the lock was never acquired, since
            // exiting an unheld lock throws SynchronizationLockException.
            try
            {
                _sync.EnterReadLock();
                return _list.IndexOf(item);
            }
            finally
            {
                if (_sync.IsReadLockHeld)
                    _sync.ExitReadLock();
            }
        }

        public void Insert(int index, T item)
        {
            try
            {
                // The write lock waits until all readers and writers have left, so no reader sees
                // a half-done insert. An index outside 0..Count throws
                // ArgumentOutOfRangeException, and the finally still releases the lock.
                _sync.EnterWriteLock();
                _list.Insert(index, item);
            }
            finally
            {
                if (_sync.IsWriteLockHeld)
                    _sync.ExitWriteLock();
            }
        }

        public void RemoveAt(int index)
        {
            try
            {
                // Removing shifts every later element down by one. An index of Count or more
                // throws, and the lock is still released.
                _sync.EnterWriteLock();
                _list.RemoveAt(index);
            }
            finally
            {
                if (_sync.IsWriteLockHeld)
                    _sync.ExitWriteLock();
            }
        }

        public T this[int index]
        {
            get
            {
                try
                {
                    _sync.EnterReadLock();
                    // An out-of-range index throws inside the try, so the read lock is released
                    // before the exception leaves.
                    return _list[index];
                }
                finally
                {
                    if (_sync.IsReadLockHeld)
                        _sync.ExitReadLock();
                }
            }
            set
            {
                try
                {
                    _sync.EnterWriteLock();
                    // Replaces an existing slot only; setting index Count does not append but
                    // throws.
                    _list[index] = value;
                }
                finally
                {
                    if (_sync.IsWriteLockHeld)
                        _sync.ExitWriteLock();
                }
            }
        }

        public void Add(T item)
        {
            try
            {
                _sync.EnterWriteLock();
                // The write lock also covers the internal array growth that List.Add may do.
                _list.Add(item);
            }
            finally
            {
                if (_sync.IsWriteLockHeld)
                    _sync.ExitWriteLock();
            }
        }

        public void Clear()
        {
            try
            {
                _sync.EnterWriteLock();
                _list.Clear();
            }
            finally
            {
                if (_sync.IsWriteLockHeld)
                    _sync.ExitWriteLock();
            }
        }

        public bool Contains(T item)
        {
            try
            {
                _sync.EnterReadLock();
                // Contains scans the list linearly under the read lock, so a large list holds off
                // writers for the whole scan.
                return _list.Contains(item);
            }
            finally
            {
                if (_sync.IsReadLockHeld)
                    _sync.ExitReadLock();
            }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            try
            {
                _sync.EnterReadLock();
                // Throws if array is null or too small from arrayIndex onward; the read lock is
                // still released.
                _list.CopyTo(array, arrayIndex);
            }
            finally
            {
                if (_sync.IsReadLockHeld)
                    _sync.ExitReadLock();
            }
        }

        public int Count
        {
            get
            {
                try
                {
                    _sync.EnterReadLock();
                    return _list.Count;
                }
                finally
                {
                    if (_sync.IsReadLockHeld)
                        _sync.ExitReadLock();
                }
            }
        }

        public bool IsReadOnly
        {
            // Always false, and needs no lock because it reads no shared state.
            get { return false; }
        }

        public bool Remove(T item)
        {
            try
            {
                _sync.EnterWriteLock();
                // Removes only the first element equal to item and returns false when none
                // matches.
                return _list.Remove(item);
            }
            finally
            {
                if (_sync.IsWriteLockHeld)
                    _sync.ExitWriteLock();
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            try
            {
                _sync.EnterReadLock();
                return _list.GetEnumerator();
            }
            finally
            {
                if (_sync.IsReadLockHeld)
                    _sync.ExitReadLock();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            try
            {
                _sync.EnterReadLock();
                return _list.GetEnumerator();
            }
            finally
            {
                if (_sync.IsReadLockHeld)
                    _sync.ExitReadLock();
            }
        }

        /// <summary>
        /// These explicit members hold no lock themselves; they call the public members, which take
        /// it, so the lock is never entered twice.
        /// </summary>
        void ICollection<T>.Add(T item)
        {
            Add(item);
        }

        void ICollection<T>.Clear()
        {
            Clear();
        }

        bool ICollection<T>.Contains(T item)
        {
            return Contains(item);
        }

        void ICollection<T>.CopyTo(T[] array, int arrayIndex)
        {
            CopyTo(array, arrayIndex);
        }

        int ICollection<T>.Count
        {
            get { return Count; }
        }

        bool ICollection<T>.IsReadOnly
        {
            get { return IsReadOnly; }
        }

        bool ICollection<T>.Remove(T item)
        {
            return Remove(item);
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
