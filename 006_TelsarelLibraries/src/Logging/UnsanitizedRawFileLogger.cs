using Telsarel.Libraries.Arguments;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository;
using System;
using System.Linq;
using log4net.Util;

namespace Telsarel.Libraries.Logging
{
    /// <summary>
    /// File-backed ILog that writes messages exactly as given. Setting LoggingEnabled to false
    /// stops all output at runtime, and no logging method lets an exception reach the caller.
    /// </summary>
    public class UnsanitizedRawFileLogger : ILog
    {
        /// <summary>
        /// With ability to log more detail and expose the Thread name.
        /// </summary>
        public const string DEFAULT_PATTERN = "%-5level::[thread::%-3thread] %date{yyyy-MM-dd HH:mm:ss.fff} - %message %newline";

        private readonly ILoggerRepository _logRepository;
        private readonly FileAppender _fileAppender;
        private readonly log4net.ILog _logger;

        /// <summary>
        /// Set this to false to prevent any events being logged
        /// </summary>
        public bool LoggingEnabled { get; set; }

        /// <summary>
        /// Returns true if debug logging is on
        /// </summary>
        public bool IsDebugEnabled
        {
            // Always true, whatever LoggingEnabled says, so these checks never skip a call. The
            // methods themselves apply LoggingEnabled.
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns true if info logging is on
        /// </summary>
        public bool IsInfoEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns true if warning logging is on
        /// </summary>
        public bool IsWarnEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns true if error logging is on
        /// </summary>
        public bool IsErrorEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns true if fatal logging is on
        /// </summary>
        public bool IsFatalEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Static, so every instance in the process shares one lock around the exists-then-create
        /// check.
        /// </summary>
        private static readonly object _sync = new object();

        /// <summary>
        /// Constructs a new instance of the FileLogger
        /// </summary>
        /// <param name="repositoryName">Name of the log repository</param>
        /// <param name="loggerName">Name of the Logger within the repository</param>
        /// <param name="filename">File where log entries should be written to</param>
        /// <param name="pattern">Patter of the log entries</param>
        /// <param name="appendToFile">Boolean indicating if log entries should be appended to the file or overwrite/replace it.  True to append, false to create a new file</param>
        /// <param name="loggingEnabled">True to log, else false</param>
        public UnsanitizedRawFileLogger(string repositoryName, string loggerName, string filename, string pattern = DEFAULT_PATTERN, bool appendToFile = true, bool loggingEnabled = true)
        {
            ArgumentHelpers.GuardAgainstNullOrWhiteSpace(repositoryName, nameof(repositoryName));
            ArgumentHelpers.GuardAgainstNullOrWhiteSpace(loggerName, nameof(loggerName));
            ArgumentHelpers.GuardAgainstNullOrWhiteSpace(filename, nameof(filename));

            this.LoggingEnabled = loggingEnabled;
            // Without the lock, two instances with the same repository name could both see it
            // missing and both call CreateRepository, and the second call would fail on the
            // duplicate name.
            lock (_sync)
            {
                // Only the first instance for a repository name builds the file appender. Later
                // instances ignore their pattern, filename and appendToFile arguments.
                if (RepoExists(repositoryName) == false)
                {
                    this._logRepository = log4net.LogManager.CreateRepository(repositoryName);
                    this._fileAppender = new FileAppender();
                    this._fileAppender.Layout = new log4net.Layout.PatternLayout(pattern);
                    this._fileAppender.File = filename;
                    this._fileAppender.AppendToFile = appendToFile;
                    this._fileAppender.ActivateOptions();
                    this._fileAppender.LockingModel = new FileAppender.MinimalLock();
                    BasicConfigurator.Configure(this._logRepository, this._fileAppender);
                }
                else
                {
                    this._logRepository = log4net.LogManager.GetRepository(repositoryName);
                    // Reuses the first appender of the existing repository and casts it to
                    // FileAppender.
                    this._fileAppender = (FileAppender)this._logRepository.GetAppenders()[0];
                }
            }
            // Each instance takes its own named logger, and all loggers in one repository write
            // through the shared appender.
            this._logger = log4net.LogManager.GetLogger(repositoryName, loggerName);
        }

        /// <summary>
        /// Wraps a logger that is already configured. The repository and appender fields stay
        /// unset, and only the given logger is used.
        /// </summary>
        internal UnsanitizedRawFileLogger(log4net.ILog logger, bool loggingEnabled = true)
        {
            this.LoggingEnabled = loggingEnabled;
            this._logger = logger;
        }

        private static bool RepoExists(string repositoryName)
        {
            return log4net.LogManager.GetAllRepositories().Any(r => r.Name == repositoryName);
        }

        #region ILog Functions

        #region Debug Functions

        /// <summary>
        /// Logs a message utilizing the Debug Log Method
        /// </summary>
        /// <param name="message">Message to log</param>
        public void Debug(string message)
        {
            // Every logging method swallows all exceptions, so a logging failure is dropped
            // silently instead of breaking the caller's work.
            try
            {
                if (LoggingEnabled)
                    this._logger.Debug(message);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Logs a message and exception utilizing the Debug Log Method
        /// </summary>
        /// <param name="message">Message to log</param>
        /// <param name="ex">Ecvpetion to log</param>
        public void Debug(string message, Exception ex)
        {
            // The compiler picks this overload over the params one when the second argument is an
            // Exception.
            try
            {
                if (LoggingEnabled)
                    this._logger.Debug(message, ex);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Logs a format message utilizing the Debug Log Method
        /// </summary>
        /// <param name="message">Message to log (can be formatted)</param>
        /// <param name="args">List of Arguements to utilize in the Format method</param>
        public void Debug(string message, params object[] args)
        {
            try
            {
                if (LoggingEnabled)
                {
                    object[] objs;
                    // Each argument passes through LogFormatter.ToLog before formatting. A null
                    // args array makes Select throw, and the catch below drops that entry.
                    var tempObjs = args
                        .Select(o => LogFormatter.ToLog(o))
                        .ToArray();

                    objs = tempObjs;
                    this._logger.DebugFormat(message, objs);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Info Functions

        public void Info(string message)
        {
            try
            {
                if (LoggingEnabled)
                    this._logger.Info(message);
            }
            catch (Exception)
            {
            }
        }

        public void Info(string message, Exception ex)
        {
            try
            {
                if (LoggingEnabled)
                    this._logger.Info(message, ex);
            }
            catch (Exception)
            {
            }
        }

        public void Info(string message, params object[] args)
        {
            try
            {
                if (LoggingEnabled)
                {
                    object[] objs;
                    var tempObjs = args
                        .Select(o => LogFormatter.ToLog(o))
                        .ToArray();


                    objs = tempObjs;
                    this._logger.InfoFormat(message, objs);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Warn Functions

        public void Warn(string message)
        {
            try
            {
                if (LoggingEnabled)
                    this._logger.Warn(message);
            }
            catch (Exception)
            {
            }
        }

        public void Warn(string message, Exception ex)
        {
            try
            {
                if (LoggingEnabled)
                    this._logger.Warn(message, ex);
            }
            catch (Exception)
            {
            }
        }

        public void Warn(string message, params object[] args)
        {
            try
            {
                if (LoggingEnabled)
                {
                    object[] objs;
                    var tempObjs = args
                        .Select(o => LogFormatter.ToLog(o))
                        .ToArray();

                    objs = tempObjs;
                    this._logger.WarnFormat(message, objs);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Error Functions

        public void Error(string message)
        {
            try
            {
                if (LoggingEnabled)
                    this._logger.Error(message);
            }
            catch (Exception)
            {
            }
        }

        public void Error(string message, Exception ex)
        {
            try
            {
                if (LoggingEnabled)
                    this._logger.Error(message, ex);
            }
            catch (Exception)
            {
            }
        }

        public void Error(string message, params object[] args)
        {
            try
            {
                if (LoggingEnabled)
                {
                    object[] objs;
                    var tempObjs = args
                        .Select(o => LogFormatter.ToLog(o))
                        .ToArray();

                    objs = (tempObjs);
                    this._logger.ErrorFormat(message, objs);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Fatal Functions

        public void Fatal(string message)
        {
            try
            {
                if (LoggingEnabled)
                    this._logger.Fatal(message);
            }
            catch (Exception)
            {
            }
        }

        public void Fatal(string message, Exception ex)
        {
            try
            {
                if (LoggingEnabled)
                    this._logger.Fatal(message, ex);
            }
            catch (Exception)
            {
            }
        }

        public void Fatal(string message, params object[] args)
        {
            try
            {
                if (LoggingEnabled)
                {
                    object[] objs;
                    var tempObjs = args
                        .Select(o => LogFormatter.ToLog(o))
                        .ToArray();

                    objs = tempObjs;
                    this._logger.FatalFormat(message, objs);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #endregion

        public void SetProperty(string propertyName, object propertyValue)
        {
            try
            {
                // A null name is ignored, because the properties indexer needs a key.
                if (propertyName == null)
                    return;

                // LogicalThreadContext properties follow the logical call context across async
                // flows. The value is stored as its string form, and a null value is stored as
                // null.
                LogicalThreadContext.Properties[propertyName] = propertyValue == null ? null : propertyValue.ToString();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closes the file of the repository's appender; an instance that wraps a given logger has none.
        /// </summary>
        public void CloseFile()
        {
            this._fileAppender?.Close();
        }
    }
}
