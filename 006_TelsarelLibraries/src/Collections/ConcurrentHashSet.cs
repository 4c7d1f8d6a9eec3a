/*
 * Wraps a HashSet<T> so that every set, collection and serialization member makes its one
 * delegated call inside a lock on a single private object. Threads can share one set this way, and
 * no two operations interleave inside the HashSet. The lock covers one call at a time. A sequence
 * such as Contains followed by Add is therefore not atomic as a whole, and another thread may
 * change the set between the two calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telsarel.Libraries.Collections
{
    [Serializable]
    public class ConcurrentHashSet<T> : ISet<T>, ICollection<T>, IEnumerable<T>, IEnumerable, ISerializable, IDeserializationCallback, IReadOnlyCollection<T>
    {
        /// <summary>
        /// The single monitor for the whole set. Every access to _internalSet goes through
        /// lock(sync); any new member that touches the HashSet without taking it can race with the
        /// others.
        /// </summary>
        private object sync = new object();

        #region ICollection<T> and IEnumerable<T> implementation
        
        /// <summary>
        /// This Add discards HashSet's result. Callers that need to know whether the item was new
        /// must call Add through an ISet&lt;T&gt; reference.
        /// </summary>
        public void Add(T item)
        {
            lock (sync)
                _internalSet.Add(item);
        }

        public void Clear()
        {
            lock (sync)
                _internalSet.Clear();
        }
                
        public bool Contains(T item)
        {
            lock (sync)
                return _internalSet.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (sync)
                _internalSet.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                lock (sync)
                    return _internalSet.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                lock (sync)
                    return false;
            }
        }

        public bool Remove(T item)
        {
            lock (sync)
                return _internalSet.Remove(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (sync)
                return _internalSet.GetEnumerator();
        }

        
        IEnumerator IEnumerable.GetEnumerator()
        {
            lock (sync)
                return _internalSet.GetEnumerator();
        }
        
        #endregion

        #region ISet<T> implementation
        
        /// <summary>
        /// This explicit implementation is reached only through an ISet&lt;T&gt; reference. Adding
        /// 5 twice returns true and then false, and the set still holds one 5.
        /// </summary>
        bool ISet<T>.Add(T item)
        {
            //HashSet<T>.Add returns bool
            lock (sync)
                return _internalSet.Add(item);
        }

        /// <summary>
        /// The other sequence is read while this set's lock is held. The lock guards only this set,
        /// so other must not be changed by another thread during the call.
        /// </summary>
        public void ExceptWith(IEnumerable<T> other)
        {
            lock (sync)
                _internalSet.ExceptWith(other);
        }

        public void IntersectWith(IEnumerable<T> other)
        {
            lock (sync)
                _internalSet.IntersectWith(other);
        }

        public bool IsProperSubsetOf(IEnumerable<T> other)
        {
            lock (sync)
                return _internalSet.IsProperSubsetOf(other);
        }

        public bool IsProperSupersetOf(IEnumerable<T> other)
        {
            lock (sync)
                return _internalSet.IsProperSupersetOf(other);
        }

        public bool IsSubsetOf(IEnumerable<T> other)
        {
            lock (sync)
                return _internalSet.IsSubsetOf(other);
        }

        public bool IsSupersetOf(IEnumerable<T> other)
        {
            lock (sync)
                return _internalSet.IsSupersetOf(other);
        }

        public bool Overlaps(IEnumerable<T> other)
        {
            lock (sync)
                return _internalSet.Overlaps(other);
        }

        public bool SetEquals(IEnumerable<T> other)
        {
            lock (sync)
                return _internalSet.SetEquals(other);
        }

        public void SymmetricExceptWith(IEnumerable<T> other)
        {
            lock (sync)
                _internalSet.SymmetricExceptWith(other);
        }

        public void UnionWith(IEnumerable<T> other)
        {
            lock (sync)
                _internalSet.UnionWith(other);
        }
        
        #endregion

        #region ISerializable and IDeserializationCallback implementation (Helper for serialization)
        
        /// <summary>
        /// Lets the inner HashSet rebuild its contents once the whole object graph has been
        /// deserialized.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            lock (sync)
                _internalSet.OnDeserialization(sender);
        }

        /// <summary>
        /// Serialization is delegated wholesale: the inner HashSet writes its own entries into
        /// info.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            lock (sync)
                _internalSet.GetObjectData(info, context);
        }
        
        #endregion

        //the real set
        private HashSet<T> _internalSet = new HashSet<T>();
    }
}
