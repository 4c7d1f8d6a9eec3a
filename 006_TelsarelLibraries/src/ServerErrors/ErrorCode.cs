using Telsarel.Libraries.Logging;
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telsarel.Libraries.ServerErrors
{
    /// <summary>
    /// An error code object.
    /// </summary>
    [DataContract,Serializable]
    public struct ErrorCode
    {
        #region Fields

        /// <summary>
        /// The logger for the class.
        /// </summary>
        static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The white-listed component.
        /// </summary>
        [DataMember]
        public int Component;

        /// <summary>
        /// The sub-component.
        /// </summary>
        [DataMember]
        public int SubComponent;

        /// <summary>
        /// The message/code.
        /// </summary>
        [DataMember]
        public int Code;

        #endregion

        /// <summary>
        /// Determines if the error is valid.
        /// </summary>
        /// <returns>Whether or not it's valid.</returns>
        public bool IsValid()
        {
            // Zero is the default for int, so a default ErrorCode is invalid. SubComponent is not
            // checked, so zero is allowed there.
            if (Component == 0)
            {
                Logger.Info("Component has not been set or was set to the default value of int.");
                return false;
            }

            if (Code == 0)
            {
                Logger.Info("Code has not been set or was set to the default value of int.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts the object into a string.
        /// </summary>
        /// <returns>The string.</returns>
        public override string ToString()
        {
            // The format is "Component.SubComponent.Code". For example, 12, 0 and 7 give "12.0.7".
            // No padding is added.
            return $"{Component}.{SubComponent}.{Code}";
        }
    }
}
