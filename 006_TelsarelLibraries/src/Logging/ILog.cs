using System;

namespace Telsarel.Libraries.Logging
{
    /// <summary>
    /// Each level has a plain, an exception and a params-format overload.
    /// </summary>
    public interface ILog
    {
        #region Properties

        /// <summary>
        /// If debug level logging is enabled.
        /// </summary>
        bool IsDebugEnabled { get; }

        /// <summary>
        /// If info level logging is enabled.
        /// </summary>
        bool IsInfoEnabled { get; }

        /// <summary>
        /// If warning level logging is enabled.
        /// </summary>
        bool IsWarnEnabled { get; }

        /// <summary>
        /// If error level logging is enabled.
        /// </summary>
        bool IsErrorEnabled { get; }

        /// <summary>
        /// If fatal level logging is enabled.
        /// </summary>
        bool IsFatalEnabled { get; }

        #endregion

        #region Debug

        /// <summary>
        /// Log at the debug level.
        /// </summary>
        /// <param name="message"></param>
        void Debug(string message);

        /// <summary>
        /// Log at the debug level, including the exception.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        void Debug(string message, Exception ex);

        /// <summary>
        /// Log a format string at the debug level.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="args"></param>
        void Debug(string message, params object[] args);

        #endregion

        #region Info

        /// <summary>
        /// Log at the info level.
        /// </summary>
        /// <param name="message"></param>
        void Info(string message);

        /// <summary>
        /// Log at the info level, including the exception.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        void Info(string message, Exception ex);

        /// <summary>
        /// Log a format string at the info level.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="args"></param>
        void Info(string message, params object[] args);

        #endregion

        #region Warn

        /// <summary>
        /// Log at the warn level.
        /// </summary>
        /// <param name="message"></param>
        void Warn(string message);

        /// <summary>
        /// Log at the warn level, including the exception.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        void Warn(string message, Exception ex);

        /// <summary>
        /// Log a format string at the warn level.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="args"></param>
        void Warn(string message, params object[] args);

        #endregion

        #region Error

        /// <summary>
        /// Log at the error level.
        /// </summary>
        /// <param name="message"></param>
        void Error(string message);

        /// <summary>
        /// Log at the error level, including the exception.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        void Error(string message, Exception ex);

        /// <summary>
        /// Log a format string at the error level.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="args"></param>
        void Error(string message, params object[] args);

        #endregion

        #region Fatal

        /// <summary>
        /// Log at the fatal level.
        /// </summary>
        /// <param name="message"></param>
        void Fatal(string message);

        /// <summary>
        /// Log at the fatal level, including the exception.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        void Fatal(string message, Exception ex);

        /// <summary>
        /// Log a format string at the fatal level.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="args"></param>
        void Fatal(string message, params object[] args);

        #endregion

        #region File

        /// <summary>
        /// Closes the current log file.
        /// </summary>
        void CloseFile();

        #endregion

        #region Other

        /// <summary>
        /// Set log property.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="propertyValue"></param>
        void SetProperty(string propertyName, object propertyValue);

        #endregion
    }
}
