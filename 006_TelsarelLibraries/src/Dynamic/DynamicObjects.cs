using System.Collections.Generic;
using System.Dynamic;
using System.Threading;
using System;
using Telsarel.Libraries.Logging;

namespace Telsarel.Libraries.Dynamic
{
    /// <summary>
    /// A value type accessor helper object used when accessing an non-nullable external or other value types.
    /// </summary>
    /// <typeparam name="T">The value type which will be accessed.</typeparam>
    public sealed class DynamicValueTypeAccessorHelper<T> : DynamicObject
    {
        /// <summary>
        /// The internal dispatch handler for this helper.
        /// </summary>
        private readonly SafeDynamicObject _internalDynamicDispatchHandler;

        /// <summary>
        /// A private parameterless constructor to ensure this type can never be instantiated without using the given constructor which takes an internal Safe Dynamic Object.
        /// </summary>
        private DynamicValueTypeAccessorHelper()
        {
            // This constructor is intentionally empty to protect against calling it.
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicValueTypeAccessorHelper{T}"/> class.
        /// </summary>
        /// <param name="internalObject">The internal object containing the fields and values accessed while setting this object.</param>
        internal DynamicValueTypeAccessorHelper(SafeDynamicObject internalObject)
        {
            _internalDynamicDispatchHandler = internalObject;
        }

        /// <summary>
        /// Tries to get the value or default from the underlying Safe Dynamic Object. If the value could not be accessed, the default value for the accessor helper will be returned.
        /// </summary>
        /// <param name="binder">The fetching binder from the Dynamic object.</param>
        /// <param name="result">After the operation is complete, this method should be called to get the result.</param>
        /// <returns>Returns true if the value field could be found and set. Otherwise, false.</returns>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // The inner object always reports success and hands back null for a missing member, so
            // null is treated as absent.
            _internalDynamicDispatchHandler.TryGetMember(binder, out result);
            if (result == null)
            {
                // Substituting default(T) lets a missing member read as, for example, 0 for int
                // instead of null, which would fail when cast to a non-nullable type.
                result = default(T);
            }

            // Reporting success always means reading a member never raises a binder error, even
            // for unknown names.
            return true;
        }

        /// <summary>
        /// Throws an invalid operation exception indicating this Dynamic member setter is not supported.
        /// </summary>
        /// <param name="binder">Unused</param>
        /// <param name="value">Unused</param>
        /// <returns>Never returns. Always throws.</returns>
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // The accessor is read-only; writes have to go through the SafeDynamicObject it wraps.
            throw new InvalidOperationException("You have obtained the Accessor helper to assist with accessing non-nullable value types. This helper does not support SET-int fields. Instead please use the original dynamic type that you started with.");
        }

        /// <summary>
        /// Throws a not implemented exception indicating the Dynamic object does not support invoking a dynamic method.
        /// </summary>
        /// <param name="binder">Unused</param>
        /// <param name="args">Unused</param>
        /// <param name="result">Unused</param>
        /// <returns>Never returns. Always throws.</returns>
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            throw new NotImplementedException($"The Telsarel type {GetType()} does not support dynamically attaching and dispatching invokable methods at this time. Currently, only setting and accessing fields is supported.");
        }
    }

    /// <summary>
    /// Provides functionality and helpers to work with dynamic objects.
    /// </summary>
    public sealed class SafeDynamicObject : DynamicObject
    {
        /// <summary>
        /// Constant for the dynamic methods logging routes through.
        /// </summary>
        private const string ToLogMethodName = "ToLog";

        /// <summary>
        /// The internal storage object.
        /// </summary>
        private readonly Dictionary<string, dynamic> _internalStorage;

        /// <summary>
        /// The dictionary access synchronization lock object.
        /// </summary>
        private readonly ReaderWriterLockSlim _sync;

        /// <summary>
        /// Initializes a new instance of the <see cref="SafeDynamicObject" /> class.
        /// </summary>
        public SafeDynamicObject()
        {
            this._internalStorage = new Dictionary<string, dynamic>();
            this._sync = new ReaderWriterLockSlim();
        }

        /// <summary>
        /// Keys are enumerated without taking the lock, unlike the other members.
        /// </summary>
        public override IEnumerable<string> GetDynamicMemberNames() => this._internalStorage.Keys;

        /// <summary>
        /// Tries to get the composite storage object of the given name.
        /// </summary>
        /// <param name="binder">The fetching binder for the dynamic object.</param>
        /// <param name="result">After the operation is complete, this method should be called to get the result.</param>
        /// <returns>Returns true if the value could be retrieved. Otherwise, false.</returns>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            try
            {
                this._sync.EnterReadLock();
                // Every read takes the read lock, so concurrent readers do not block each other
                // but do wait for a writer.
                if (this._internalStorage.ContainsKey(binder.Name))
                {
                    this._internalStorage.TryGetValue(binder.Name, out result);
                }
                else
                {
                    result = null;
                }
            }
            catch (Exception)
            {
                // Any failure during lookup reads as null, so callers cannot tell an error from a
                // missing member.
                result = null;
            }
            finally
            {
                // The finally exits the lock on every path; if EnterReadLock itself had thrown,
                // this exit would throw as well.
                this._sync.ExitReadLock();
            }

            return true;
        }

        /// <summary>
        /// Sets the composite storage object of the given name.
        /// </summary>
        /// <param name="binder">The setting binder for the dynamic object.</param>
        /// <param name="value">The value to set.</param>
        /// <returns>Returns true if the value could be set. Otherwise, false.</returns>
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            try
            {
                this._sync.EnterWriteLock();
                // The indexer adds or overwrites, so setting the same name twice keeps only the
                // last value.
                this._internalStorage[binder.Name] = value;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                this._sync.ExitWriteLock();
            }

            return true;
        }

        /// <summary>
        /// Tries to invoke the specified dynamic member with the given arguments. The only supported dynamic function is the ToLog extension method.
        /// </summary>
        /// <param name="binder">The invoking binder for the method.</param>
        /// <param name="args">An array of arguments to pass on to the invoked method.</param>
        /// <param name="result">After the operation is complete, this method should be called to get the result.</param>
        /// <returns>Returns true if the dynamic method could be called. Otherwise, false.</returns>
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            if (binder.Name != ToLogMethodName)
            {
                throw new NotImplementedException($"The Telsarel {nameof(SafeDynamicObject)} type does not support dynamically attaching and dispatching invokable methods at this time. Currently, only setting and accessing fields is supported.");
            }

            try
            {
                this._sync.EnterReadLock();
                // Only the first extra argument is passed to ToLog, and it goes as its string
                // form; a null first argument throws and yields an empty string.
                result = args.Length == 0 ? this._internalStorage.ToLog() : this._internalStorage.ToLog(args[0].ToString());
            }
            catch (Exception)
            {
                // The logging call yields an empty string on failure instead of throwing, so
                // logging never disrupts the caller.
                result = string.Empty;
            }
            finally
            {
                this._sync.ExitReadLock();
            }

            return true;
        }

        /// <summary>
        /// Gets the value or default from the Safe Dynamic Object.
        /// </summary>
        /// <typeparam name="T">The type of value to access.</typeparam>
        /// <returns>Returns a <see cref="DynamicValueTypeAccessorHelper{T}"/> object which can be converted to a value type.</returns>
        public DynamicValueTypeAccessorHelper<T> GetValueOrDefault<T>()
        {
            // A new accessor is made on each call; it holds a reference to this object, so it sees
            // later changes rather than a snapshot.
            return new DynamicValueTypeAccessorHelper<T>(this);
        }
    }
}
