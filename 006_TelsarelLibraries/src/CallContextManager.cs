using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using Telsarel.Libraries.Collections;
using Telsarel.Libraries.ServerErrors;
using System.Runtime.CompilerServices;
using Telsarel.Libraries.Logging;

namespace Telsarel.Libraries
{
    /// <summary>
    /// Holds per-logical-call state in the remoting CallContext. Data set with LogicalSetData flows
    /// into async continuations and into threads started from the call. So errors recorded deeper
    /// in a request can be read back where the request began.
    /// </summary>
    public static class CallContextManager
    {
        #region Members (Properties)
        private static readonly ILog Logger = LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// One lock is shared by every thread and call. Monitor locks are reentrant, so the public
        /// methods can take it and then read ErrorList, which takes it again on the same thread.
        /// </summary>
        private static readonly object _sync = new object();
        #endregion

        #region Members (Constants)

        /// <summary>
        /// Every error method reads and writes this one slot. TrySetData with the same key replaces
        /// the error list.
        /// </summary>
        public const string ERRORS_CALL_CONTEXT_KEY = "Shif4.ServerErrors";
        public const int MESSAGE_MAX_LENGTH = 255;

        #endregion

        #region Members (Private/Internal readonly)

        /// <summary>
        /// Get a ConcurrentList of ServerErrors from the logical call context of the current thread.
        /// </summary>
        private static ConcurrentList<ServerError> ErrorList
        {
            get
            {
                try
                {
                    lock (_sync)
                    {
                        // Creates the list on first use, so callers of this getter never get null.
                        // A later TryInitializeServerErrorsContainer swaps in a fresh list.
                        ConcurrentList<ServerError> errorList =
                            (ConcurrentList<ServerError>)CallContext.LogicalGetData(ERRORS_CALL_CONTEXT_KEY);

                        if (errorList == null)
                        {
                            errorList = new ConcurrentList<ServerError>();
                            CallContext.LogicalSetData(ERRORS_CALL_CONTEXT_KEY, errorList);
                        }

                        return errorList;
                    }
                }
                catch (Exception e)
                {
                    Logger.Info("Unable to obtain the ErrorList.", e);
                    throw e;
                }
            }
        }

        #endregion

        #region Methods (Public)

        public static ServerError[] TryGetServerErrors()
        {
            try
            {
                lock (_sync)
                {
                    // The copy is made under the lock, so the returned array is a snapshot. Errors
                    // added later don't appear in it, and changes to the array don't reach the
                    // list.
                    ServerError[] _errorList = new ServerError[ErrorList.Count];

                    ErrorList.CopyTo(_errorList, 0);

                    return _errorList;
                }
            }
            catch (Exception e)
            {
                Logger.Info("Unable to obtain the ErrorList. Will return an empty array.", e);
                return null;
            }
        }

        /// <summary>
        /// Will clear the concurrentList from the logical CallContext (for the current thread) and 
        /// overwrite it with a brand new ConcurrentList.
        /// </summary>
        /// <returns>bool - Was it possible to 'initialize' the ConcurrentList?</returns>
        public static bool TryInitializeServerErrorsContainer()
        {
            try
            {
                lock (_sync)
                {
                    // Replacing the list, rather than clearing it, leaves any reference to the old
                    // list untouched.
                    CallContext.LogicalSetData(ERRORS_CALL_CONTEXT_KEY, new ConcurrentList<ServerError>());
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Info("Unable to inject a new ConcurrentList into the logical CallContext.", e);
                return false;
            }
        }

        /// <summary>
        /// Will try to clear an existing concurrentList from the logical CallContext for the current thread.
        /// </summary>
        /// <returns>bool - Was it possible to clear the ConcurrentList?</returns>
        public static bool TryClearServerErrors()
        {
            try
            {
                lock (_sync)
                {
                    ErrorList.Clear();
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Info("Unable to clear the ErrorList.", e);
                return false;
            }
        }

        /// <summary>
        /// filePath, memberName and lineNumber are filled in by the compiler at the call site, so
        /// callers normally leave them out.
        /// </summary>
        public static bool TrySetServerError(ErrorCode errorCode, string message, string details = "", [CallerFilePath]  string filePath = "", [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            try
            {
                // Null or whitespace messages skip the length check and are stored. A
                // 256-character message is rejected outright, not truncated.
                if (!string.IsNullOrWhiteSpace(message) && message.Length > MESSAGE_MAX_LENGTH)
                {
                    Logger.Info(string.Format("Message is too long. The maximum is {0} characters.", MESSAGE_MAX_LENGTH));
                    return false;
                }

                if (!errorCode.IsValid())
                {
                    Logger.Info("Error code did not validate.");
                    return false;
                }
                
                InjectError(new ServerError() { ErrorCode = errorCode, Message = message, Details = details, FilePath = filePath, MemberName = memberName, LineNumber = lineNumber });

                return true;
            }
            catch (Exception e)
            {
                Logger.Info("An attempt was made to set a server error, but we were unable.", e);
                return false;
            }
        }

        /// <param name="key">The caller must take care that their data's key is unique (both within their namespace and logicalCallContext blackboard).</param>
        /// <returns>bool - Was it possible to set the specified data into the logical CallContext.</returns>
        public static bool TrySetData(string key, object value)
        {
            try
            {
                lock (_sync)
                {
                    CallContext.LogicalSetData(key, value);
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Info("Unable to add data to the logical CallContext.", e);
                return false;
            }
        }

        /// <summary>
        /// Will attempt to retrieve logical call context data organized under the specified key.
        /// </summary>
        /// <typeparam name="T">
        /// The type the stored data is cast to.
        /// </typeparam>
        /// <param name="exception">Any exceptions that occur during retrieval are going to be returned in this out parameter. 
        /// If no exceptions occur, 'exception' stays null.</param>
        /// <returns>T - The data stored under the key, cast to T. 
        /// While the method is guaranteed not to throw an exception (preferring to set and return exceptions as the intended 'out' parameters instead),
        /// it is worth noting that it is not guaranteed to not return null.</returns>
        public static T GetData<T>(string key, out Exception exception)
        {
            try
            {
                lock (_sync)
                {
                    // If nothing is stored under key and T is a non-nullable value type, unboxing
                    // null throws. In that case default(T) comes back with exception set. A stored
                    // value of another type fails the same way.
                    T val = (T)CallContext.LogicalGetData(key);
                    exception = null;
                    return val;
                }
            }
            catch (Exception e)
            {
                exception = e;
                Logger.Info("Unable to retrieve data from the logical CallContext.", e);
                return default(T);
            }
        }

        #endregion

        #region Methods (Private)

        /// <summary>
        /// Add a ServerError to the ConcurrentList of messages in the current thread's logical CallContext.
        /// </summary>
        private static void InjectError(ServerError error)
        {
            lock (_sync)
            {
                ErrorList.Add(error);
            }
        }

        #endregion
    }

    /// <summary>
    /// Specifies that the decorated element (class, interface, method, etc) is a temporary implementation.
    /// When merging into a TRUNK, these implementations need to be extracted and implemented properly.
    /// </summary>
    public class PlaceholderAttribute : Attribute
    {
        public PlaceholderAttribute(string Message = null)
        {
        }
    }
}
