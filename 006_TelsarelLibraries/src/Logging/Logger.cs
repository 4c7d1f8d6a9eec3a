/*
 * Wraps a log4net logger behind ILog. Each call checks its level, prefixes the message with the
 * calling method's name in a fixed 50-character column, and masks card-number-like digit runs in
 * the message. Warn, Error and Fatal entries are written at Info until the process has run for a
 * configured number of seconds. The start time, the threshold flag and the cached wait setting are
 * static, so all Logger instances share them. A failure while logging is caught and reported once
 * at Info, and is never passed to the caller.
 */
using log4net;
using log4net.Core;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using log4net.Util;
using log4net.Util.TypeConverters;
using Telsarel.Libraries.Settings;

namespace Telsarel.Libraries.Logging
{
    public class Logger : ILog
    {
        private const string LOGGING_EXCEPTION_MESSAGE = "Logger.cs: Error logging message.";

        public const string TIME_TO_WAIT_BEFORE_RAISING_ALERTS_SETTING_NAME = "Telsarel:TimeToWaitBeforeRaisingAlerts";
        /// <summary>
        /// Shared by every Logger instance. Once any instance sees the wait elapse, this stays true
        /// for the life of the process and the uptime check stops.
        /// </summary>
        static bool _timeToWaitThresholdPassed;
        /// <summary>
        /// Default wait in seconds, passed to SettingsHelper alongside the setting name above.
        /// </summary>
        public const int TIME_TO_WAIT_BEFORE_RAISING_ALERTS_DEFAULT = 300;
        /// <summary>
        /// Process start time in UTC, read once on first use and then reused.
        /// </summary>
        static DateTime? _startTime;
        static int? _SecondsToWaitBeforeRaisingAlerts;
        /// <summary>
        /// Read lazily and cached in a static field. A setting that cannot be read is wrapped in
        /// InvalidOperationException and left uncached, so the next call tries again. The internal
        /// setter replaces the value directly.
        /// </summary>
        public static int SecondsToWaitBeforeRaisingAlerts
        {
            get
            {
                if (!_SecondsToWaitBeforeRaisingAlerts.HasValue)
                {
                    try
                    {
                        _SecondsToWaitBeforeRaisingAlerts = SettingsHelper.GetIntegerSetting(TIME_TO_WAIT_BEFORE_RAISING_ALERTS_SETTING_NAME, TIME_TO_WAIT_BEFORE_RAISING_ALERTS_DEFAULT);
                    }
                    catch (Exception ex)
                    {
                        throw new InvalidOperationException($"There was a problem parsing the setting: {TIME_TO_WAIT_BEFORE_RAISING_ALERTS_SETTING_NAME}. The setting should be an integer representing the number of seconds to wait before logging events at higher than the INFO level. To avoid this error, please correct the issue or remove the setting.", ex);
                    }
                }
                return _SecondsToWaitBeforeRaisingAlerts.Value;
            }
            internal set { _SecondsToWaitBeforeRaisingAlerts = value; }
        }

        /// <summary>
        /// When set to True, this will cause this Logger to downgrade warning, error and fatal messages to info level.
        /// This is important for applications which are to support "blue-green deployments", where brand new versions of
        /// the application are put into production and the old versions must be shut down.
        /// 
        /// Old versions had warning, error and fatal messages logged as INFO to avoid triggering alerts on the old version.
        /// Because there is no easy way to dynamically set this on old versions without rebuilding all of the projects (which might not even possible if previous releases cannot be rebuilt),
        /// starting with this version, each time a message is logged, the flag checks the App Pool Start Time.
        /// If the time the process is running is less than the "Telsarel:TimeToWaitBeforeRaisingAlerts" setting, then the DowngradeAlertsToInfo field is set to true.
        /// Otherwise the DowngradeAlertsToInfo setting is set to False, and it stays false for this version of the app until recycled.
        /// </summary>
        public bool DowngradeAlertsToInfo { get; set; } = false;
        private readonly log4net.ILog _logger;

        /// <summary>
        /// Wraps the log4net logger named after type. The second constructor wraps a log4net logger
        /// supplied directly.
        /// </summary>
        public Logger(Type type)
        {
            _logger = log4net.LogManager.GetLogger(type);
        }

        public Logger(log4net.ILog logger)
        {
            _logger = logger;
        }

        public bool IsDebugEnabled { get { return _logger.IsDebugEnabled; } }
        public bool IsInfoEnabled { get { return _logger.IsInfoEnabled; } }
        public bool IsWarnEnabled { get { return _logger.IsWarnEnabled; } }
        public bool IsErrorEnabled { get { return _logger.IsErrorEnabled; } }
        public bool IsFatalEnabled { get { return _logger.IsFatalEnabled; } }

        /// <summary>
        /// Every logging method follows the same steps: return early if the level is off, name the
        /// calling method, sanitize and prefix the message, then write it. Any exception is
        /// reported once at Info, and if that report also fails the exception is dropped.
        /// </summary>
        public void Debug(string message)
        {
            try
            {
                if (!_logger.IsDebugEnabled) { return; }
                // StackFrame(1) skips this method's own frame, so the name is that of the method
                // that called Debug.
                var callerMemberName = GetCallerMemberName(new StackFrame(1));
                _logger.Debug(GetFormattedMessage(message, callerMemberName));
            }
            catch (Exception ex)
            {
                try { _logger.Info(LOGGING_EXCEPTION_MESSAGE, ex); }
                catch (Exception) { /*  No Op */ }
            }
        }

        public void Debug(string message, Exception ex)
        {
            try
            {
                if (!_logger.IsDebugEnabled) { return; }
                var callerMemberName = GetCallerMemberName(new StackFrame(1));
                _logger.Debug(GetFormattedMessage(message, callerMemberName), ex);
            }
            catch (Exception exc)
            {
                try { _logger.Info(LOGGING_EXCEPTION_MESSAGE, exc); }
                catch (Exception) { /*  No Op */ }
            }
        }

        /// <summary>
        /// After sanitizing, the message is used as a log4net format string, and each arg is first
        /// converted by LogFormatter.ToLog. Braces in the message act as placeholders, for example
        /// "id={0}" with one arg.
        /// </summary>
        public void Debug(string message, params object[] args)
        {
            try
            {
                if (!_logger.IsDebugEnabled) { return; }
                var callerMemberName = GetCallerMemberName(new StackFrame(1));
                var logMessages = SerializeParamsToLogStrings(args);
                _logger.DebugFormat(GetFormattedMessage(message, callerMemberName), logMessages);
            }
            catch (Exception exc)
            {
                try { _logger.Info(LOGGING_EXCEPTION_MESSAGE, exc); }
                catch (Exception) { /*  No Op */ }
            }
        }

        public void Info(string message)
        {
            try
            {
                if (!_logger.IsInfoEnabled) { return; }
                // Info has no downgrade step; it only checks the Info level.
                var callerMemberName = GetCallerMemberName(new StackFrame(1));
                _logger.Info(GetFormattedMessage(message, callerMemberName));
            }
            catch (Exception ex)
            {
                try { _logger.Info(LOGGING_EXCEPTION_MESSAGE, ex); }
                catch (Exception) { /*  No Op */ }
            }
        }

        public void Info(string message, Exception ex)
        {
            try
            {
                if (!_logger.IsInfoEnabled) { return; }
                var callerMemberName = GetCallerMemberName(new StackFrame(1));
                _logger.Info(GetFormattedMessage(message, callerMemberName), ex);
            }
            catch (Exception exc)
            {
                try { _logger.Info(LOGGING_EXCEPTION_MESSAGE, exc); }
                catch (Exception) { /*  No Op */ }
            }
        }

        public void Info(string message, params object[] args)
        {
            try
            {
                if (!_logger.IsInfoEnabled) { return; }
                var callerMemberName = GetCallerMemberName(new StackFrame(1));
                var logMessages = SerializeParamsToLogStrings(args);
                
                _logger.InfoFormat(GetFormattedMessage(message, callerMemberName), logMessages);
            }
            catch (Exception exc)
            {
                try { _logger.Info(LOGGING_EXCEPTION_MESSAGE, exc); }
                catch (Exception) { /*  No Op */ }
            }
        }

        /// <summary>
        /// The enabled check is made against the Warn level, not against the Info level that the
        /// entry may be written at.
        /// </summary>
        public void Warn(string message)
        {
            try
            {
                if (!_logger.IsWarnEnabled) { return; }
                var callerMemberName = GetCallerMemberName(new StackFrame(1));

                if(IsDowngradingAlertsToInfo())
                    _logger.Info(GetFormattedMessage(message, callerMemberName));
                else
                    _logger.Warn(GetFormattedMessage(message, callerMemberName));
            }
            catch (Exception ex)
            {
                try { _logger.Info(LOGGING_EXCEPTION_MESSAGE, ex); }
                catch (Exception) { /*  No Op */ }
            }
        }

        public void Warn(string message, Exception ex)
        {
            try
            {
                if (!_logger.IsWarnEnabled) { return; }
                var callerMemberName = GetCallerMemberName(new StackFrame(1));

                if (IsDowngradingAlertsToInfo())
                    _logger.Info(GetFormattedMessage(message, callerMemberName), ex);
                else
                    _logger.Warn(GetFormattedMessage(message, callerMemberName), ex);
            }
            catch (Exception exc)
            {
                try { _logger.Info(LOGGING_EXCEPTION_MESSAGE, exc); }
                catch (Exception) { /*  No Op */ }
            }
        }

        public void Warn(string message, params object[] args)
        {
            try
            {
                if (!_logger.IsWarnEnabled) { return; }
                var callerMemberName = GetCallerMemberName(new StackFrame(1));
                var logMessages = SerializeParamsToLogStrings(args);

                if (IsDowngradingAlertsToInfo())
                    _logger.InfoFormat(GetFormattedMessage(message, callerMemberName), logMessages);
                else
                    _logger.WarnFormat(GetFormattedMessage(message, callerMemberName), logMessages);
            }
            catch (Exception exc)
            {
                try { _logger.Info(LOGGING_EXCEPTION_MESSAGE, exc); }
                catch (Exception) { /*  No Op */ }
            }
        }

        public void Error(string message)
        {
            try
            {
                if (!_logger.IsErrorEnabled) { return; }
                var callerMemberName = GetCallerMemberName(new StackFrame(1));
                if (IsDowngradingAlertsToInfo())
                    _logger.Info(GetFormattedMessage(message, callerMemberName));
                else
                    _logger.Error(GetFormattedMessage(message, callerMemberName));
            }
            catch (Exception ex)
            {
                try { _logger.Info(LOGGING_EXCEPTION_MESSAGE, ex); }
                catch (Exception) { /*  No Op */ }
            }
        }

        public void Error(string message, Exception ex)
        {
            try
            {
                if (!_logger.IsErrorEnabled) { return; }
                var callerMemberName = GetCallerMemberName(new StackFrame(1));

                if (IsDowngradingAlertsToInfo())
                    _logger.Info(GetFormattedMessage(message, callerMemberName), ex);
                else
                    _logger.Error(GetFormattedMessage(message, callerMemberName), ex);
            }
            catch (Exception exc)
            {
                try { _logger.Info(LOGGING_EXCEPTION_MESSAGE, exc);  }
                catch (Exception) { /*  No Op */ }
            }
        }

        public void Error(string message, params object[] args)
        {
            try
            {
                if (!_logger.IsErrorEnabled) { return; }
                var callerMemberName = GetCallerMemberName(new StackFrame(1));
                var logMessages = SerializeParamsToLogStrings(args);

                if (IsDowngradingAlertsToInfo())
                    _logger.InfoFormat(GetFormattedMessage(message, callerMemberName), logMessages);
                else
                    _logger.ErrorFormat(GetFormattedMessage(message, callerMemberName), logMessages);
            }
            catch (Exception exc)
            {
                try { _logger.Info(LOGGING_EXCEPTION_MESSAGE, exc);  }
                catch (Exception) { /*  No Op */ }
            }
        }

        public void Fatal(string message)
        {
            try
            {
                if (!_logger.IsFatalEnabled) { return; }
                var callerMemberName = GetCallerMemberName(new StackFrame(1));

                if (IsDowngradingAlertsToInfo())
                    _logger.Info(GetFormattedMessage(message, callerMemberName));
                else
                    _logger.Fatal(GetFormattedMessage(message, callerMemberName));
            }
            catch (Exception ex)
            {
                try { _logger.Info(LOGGING_EXCEPTION_MESSAGE, ex); }
                catch (Exception) { /*  No Op */ }
            }
        }

        public void Fatal(string message, Exception ex)
        {
            try
            {
                if (!_logger.IsFatalEnabled) { return; }
                var callerMemberName = GetCallerMemberName(new StackFrame(1));

                if (IsDowngradingAlertsToInfo())
                    _logger.Info(GetFormattedMessage(message, callerMemberName), ex);
                else
                    _logger.Fatal(GetFormattedMessage(message, callerMemberName), ex);
            }
            catch (Exception exc)
            {
                try { _logger.Info(LOGGING_EXCEPTION_MESSAGE, exc); }
                catch (Exception) { /*  No Op */ }
            }
        }

        public void Fatal(string message, params object[] args)
        {
            try
            {
                if (!_logger.IsFatalEnabled) { return; }
                var callerMemberName = GetCallerMemberName(new StackFrame(1));
                var logMessages = SerializeParamsToLogStrings(args);
                
                if (IsDowngradingAlertsToInfo())
                    _logger.InfoFormat(GetFormattedMessage(message, callerMemberName), logMessages);
                else
                    _logger.FatalFormat(GetFormattedMessage(message, callerMemberName), logMessages);
            }
            catch (Exception exc)
            {
                try { _logger.Info(LOGGING_EXCEPTION_MESSAGE, exc); }
                catch (Exception) { /*  No Op */ }
            }
        }

        private const int CALLING_MEMBER_NAME_WIDTH = 50;

        /// <summary>
        /// Builds "Namespace.Type.Method" for the frame and fits it to a 50-character column.
        /// Longer names keep their last 50 characters, and shorter ones are padded with spaces.
        /// Example: "Telsarel.Libraries.Encryption.AES.Encrypt" is 41 characters long and gains 9
        /// spaces.
        /// </summary>
        private static string GetCallerMemberName(StackFrame sf)
        {
            MethodBase mb = sf.GetMethod();
            string className = (mb.DeclaringType?.ToString() ?? "") + "." + mb.Name;

            return className.Substring(Math.Max(0, className.Length - CALLING_MEMBER_NAME_WIDTH)).PadRight(CALLING_MEMBER_NAME_WIDTH, ' ');
        }

        /// <summary>
        /// Matches a run of 13 to 19 digits (4 + 5 to 11 + 4) with no digit directly before or
        /// after it. The outer groups capture the bounding character or string edge so the
        /// replacement can put it back.
        /// </summary>
        internal const string CardNumberRegex = @"(^|[^\d])(\d{4})\d{5,11}(\d{4})([^\d]|$)";

        /// <summary>
        /// Keeps the bounding characters and the first and last four digits, with 16 asterisks in
        /// between whatever the hidden length. Example: "card 4111111111111111." becomes "card
        /// 4111****************1111.".
        /// </summary>
        internal const string CardNumberReplacementRegex = @"$1$2" + FieldMasker.FULL_MASK_REPLACEMENT + @"$3$4";

        private static string GetFormattedMessage(string message, string callerMemberName)
        {
            return $"[{callerMemberName}] {GetSanitizedMessage(message)}";
        }

        /// <summary>
        /// A null or whitespace message becomes an empty string, so the entry holds just the
        /// bracketed caller name.
        /// </summary>
        internal static string GetSanitizedMessage(string message)
        {
            if (String.IsNullOrWhiteSpace(message))
            {
                return String.Empty;
            }

            return Regex.Replace(message, CardNumberRegex, CardNumberReplacementRegex);
        }

        /// <summary>
        /// Overriding the default serialization routine that log4net uses to log things.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static object[] SerializeParamsToLogStrings(object[] args)
        {
            // A null args array throws here, and the calling method's catch then writes the
            // logging-failure entry instead.
            var result = new object[args.Length];
            for (var i = 0; i < args.Length; i++)
            {
                result[i] = LogFormatter.ToLog(args[i], "", 0);
            }
            return result;
        }

        /// <summary>
        /// Compares process uptime with SecondsToWaitBeforeRaisingAlerts on every call until the
        /// wait has passed. Example with the default 300: at 180 seconds of uptime it sets
        /// DowngradeAlertsToInfo to true and returns true. At 300 seconds or more it sets the
        /// shared flag, sets the property to false and returns false. Once the shared flag is set,
        /// this instance's DowngradeAlertsToInfo is returned as last set, with no further check.
        /// </summary>
        public bool IsDowngradingAlertsToInfo()
        {
            if(_timeToWaitThresholdPassed == false)
            {
                // The time started been determined yet. The process has to be started in order to know the time it started!
                if (!_startTime.HasValue)
                    _startTime = System.Diagnostics.Process.GetCurrentProcess().StartTime.ToUniversalTime();

                double secondsSinceStarted = (DateTime.UtcNow - _startTime.Value).TotalSeconds;

                // Check if the seconds since started exceeds the setting value for TimeToWaitBeforeRaisingAlerts
                // Once we decide to raise the alerts, we no longer go through this section since we stop updating the process start time
                if (secondsSinceStarted >= SecondsToWaitBeforeRaisingAlerts)
                {
                    _timeToWaitThresholdPassed = true;
                    DowngradeAlertsToInfo = false;
                }
                else
                    DowngradeAlertsToInfo = true;
            }

            return DowngradeAlertsToInfo;
        }

        /// <summary>
        /// Stores the value's ToString() in log4net's LogicalThreadContext, where layouts can print
        /// it. A null value stores null, a null name is ignored, and any exception is swallowed.
        /// </summary>
        public void SetProperty(string propertyName, object propertyValue)
        {
            try
            {
                if(propertyName == null)
                {
                    return;
                }
                LogicalThreadContext.Properties[propertyName] = (propertyValue == null) ? null : propertyValue.ToString();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closes the files of the file appenders in this logger's repository.
        /// </summary>
        public void CloseFile()
        {
            // The appenders come from the whole log4net repository, so this closes the file
            // appenders used by every logger in it, not only this one.
            foreach (var appender in _logger.Logger.Repository.GetAppenders().OfType<log4net.Appender.FileAppender>())
            {
                appender.Close();
            }
        }
    }
}
