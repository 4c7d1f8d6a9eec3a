/*
 * Samples Windows performance counters for the current process on a background thread and logs
 * when a counter's configured thresholds change state. Start runs only when a setting read in the
 * static constructor enables it; it resolves the environment, loads interval settings, then
 * launches PerfMonitorLoop. The loop waits a baseline period and builds one PerformanceCounter per
 * configured rule set. Each cycle, PopulateStatistics appends a timestamped CounterHistory per
 * rule set to the shared statsHistory and passes it to ApplyRuleset, then TrimHistory caps each
 * list. ApplyRuleset logs only when a threshold state changes, and in production it logs
 * error-level crossings as warnings.
 */
namespace Telsarel.Libraries.Monitoring
{
    using Telsarel.Libraries.Logging;
    using Telsarel.Libraries.Settings;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using Environment = Telsarel.Libraries.Environment;

    public static class PerfMonitor
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public const int UNHANDLED_EXCEPTION_COUNT_ERROR = 1;
        public const int THREAD_COUNT_WARN = 60;
        public const int THREAD_COUNT_ERROR = 180;
        public const int MEMORY_BYTES_USAGE_WARN = 80000000; // 80 MB
        public const int MEMORY_BYTES_USAGE_ERROR = 160000000; // 160 MB

        /// <summary>
        /// Defaults are in seconds, except the history count; LoadSettings may replace the values
        /// below on the first successful Start.
        /// </summary>
        public const int DEFAULT_POLL_FREQUENCY = 3600; // 1 hour
        public const int DEFAULT_BASELINE_WAIT_LENGTH = 60; // 1 minute
        public const int DEFAULT_MAX_HISTORIES_TO_STORE = 10;

        /// <summary>
        /// Public mutable values that LoadSettings overwrites; the loop multiplies them by 1000 for
        /// Thread.Sleep, so the default 3600 becomes a 3,600,000 ms sleep between polls.
        /// </summary>
        public static int POLL_FREQUENCY_SECONDS = DEFAULT_POLL_FREQUENCY;
        public static int BASELINE_WAIT_LENGTH_SECONDS = DEFAULT_BASELINE_WAIT_LENGTH;
        public static int MAX_HISTORIES_TO_STORE = DEFAULT_MAX_HISTORIES_TO_STORE;

        /// <summary>
        /// Keys read through SettingsHelper: the Enabled key only in the static constructor, the
        /// environment key in SetEnvironmentLevel, the rest in LoadSettings.
        /// </summary>
        public const string PerfMonitorEnvironmentSettingName = "Process:Environment";
        public const string PerfMonitorPollFrequencySettingName = "PerfMonitor:PollFrequency";
        public const string BaselineWaitLengthSettingName = "PerfMonitor:BaselineWait";
        public const string MaxHistoriesToStoreSettingName = "PerfMonitor:MaxCounterReadings";
        public const string PerfMonitorEnabledSettingName = "PerfMonitor:Enabled";

        /// <summary>
        /// Appended to the warning that replaces an Error log whenever _environmentLevel carries
        /// the Production flag.
        /// </summary>
        internal const string PRODUCTION_CAVEAT_MESSAGE = "(ERROR_THRESHOLD crossed, but logging at WARN to avoid an unnecessary escalation since this is production.)";

        /// <summary>
        /// Set only by the static constructor, which runs once per AppDomain, so changing the
        /// setting later has no effect until the process restarts; it stays false if that
        /// constructor throws.
        /// </summary>
        public static bool PerfMonitorEnabled { get; private set; }

        /// <summary>
        /// One list per rule set of timestamped histories, oldest first; only the monitor thread
        /// reads or writes it, through PopulateStatistics and TrimHistory.
        /// </summary>
        private static readonly Dictionary<CounterRuleSet, List<Tuple<DateTime, CounterHistory>>> statsHistory = new Dictionary<CounterRuleSet, List<Tuple<DateTime, CounterHistory>>>();

        /// <summary>
        /// Flag set built by SetEnvironmentLevel during Start; ApplyRuleset checks it for
        /// Production to decide between Error and Warn.
        /// </summary>
        private static Environment _environmentLevel;

        /// <summary>
        /// Guarded by _lock and set true once the thread is launched; it is never reset, so if the
        /// loop later exits, Start will not launch it again.
        /// </summary>
        private static bool _started = false;
        private static readonly object _lock = new object();

        /// <summary>
        /// Used as the performance counter instance name and in every log line; stays null if the
        /// static constructor fails before assigning it.
        /// </summary>
        private static readonly string _myProcessName;

        /// <summary>
        /// Exceptions are logged at Info and swallowed, so a failure here leaves PerfMonitorEnabled
        /// false and Start declines to run.
        /// </summary>
        static PerfMonitor()
        {
            try
            {
                _myProcessName = Process.GetCurrentProcess().ProcessName;
                PerfMonitorEnabled = SettingsHelper.GetBooleanSetting(PerfMonitorEnabledSettingName, false);
            }
            catch (Exception ex)
            {
                Logger.Info("An error occurred while constructing the PerfMonitor.", ex);
            }
        }

        /// <summary>
        /// Reads the three interval settings, falling back to the defaults; the values are used as
        /// read, in seconds or as a count.
        /// </summary>
        private static void LoadSettings()
        {
            Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin");

            try
            {
                POLL_FREQUENCY_SECONDS = SettingsHelper.GetIntegerSetting(PerfMonitorPollFrequencySettingName, DEFAULT_POLL_FREQUENCY);
                BASELINE_WAIT_LENGTH_SECONDS = SettingsHelper.GetIntegerSetting(BaselineWaitLengthSettingName, DEFAULT_BASELINE_WAIT_LENGTH);
                MAX_HISTORIES_TO_STORE = SettingsHelper.GetIntegerSetting(MaxHistoriesToStoreSettingName, DEFAULT_MAX_HISTORIES_TO_STORE);
            }
            finally
            {
                Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
            }
        }

        /// <summary>
        /// Maps the environment setting to Environment flags that decide how threshold errors are
        /// logged.
        /// </summary>
        private static void SetEnvironmentLevel()
        {
            Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin");

            try
            {
                string environment = SettingsHelper.GetStringSetting(PerfMonitorEnvironmentSettingName);

                // A missing or blank setting becomes "undefined", which falls to the default
                // branch and is treated as production.
                environment = string.IsNullOrWhiteSpace(environment) ? "undefined" : environment.ToLower();

                // Reset before the flags are OR-ed in, so the result depends only on the current
                // setting.
                _environmentLevel = Environment.Undefined;

                switch (environment.ToLower())
                {
                    case "development":
                        Logger.Info("Environment configured: Development");
                        Logger.Info("Environment behavior: Development");
                        _environmentLevel |= Environment.Development;
                        break;
                    // Named test environments set their own flag and then jump to the test case,
                    // so "certify", for example, yields Certify plus Test.
                    case "warthog":
                        Logger.Info("Environment configured: Warthog");
                        _environmentLevel |= Environment.Warthog;
                        goto case "test";
                    case "trailerhood":
                        Logger.Info("Environment configured: Trailerhood");
                        _environmentLevel |= Environment.Trailerhood;
                        goto case "test";
                    case "certify":
                        Logger.Info("Environment configured: Certify");
                        _environmentLevel |= Environment.Certify;
                        goto case "test";
                    case "test":
                        Logger.Info("Environment behavior: Test");
                        _environmentLevel |= Environment.Test;
                        break;
                    // Any unrecognized value, including "production" and "undefined", sets
                    // Production, which makes ApplyRuleset downgrade Error logs to Warn.
                    default:
                        Logger.Info("Environment behavior: Production");
                        _environmentLevel |= Environment.Production;
                        break;
                }
            }
            finally
            {
                Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
            }
        }

        /// <summary>
        /// Returns whether the monitor is running: false when disabled or when startup threw, true
        /// when this or an earlier call launched the thread.
        /// </summary>
        public static bool Start()
        {
            Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin");

            try
            {
                if (!PerfMonitorEnabled)
                {
                    Logger.Info($"PerfMonitor.Start was called, but PerfMonitor is not enabled. To change this, add a setting to the App/Web.Config appSettings section with setting name: {PerfMonitorEnabledSettingName}. Set the value to true.");
                    return false;
                }

                // The lock lets only one of several concurrent callers launch the thread; later
                // calls just return the current _started value.
                lock (_lock)
                {
                    if (!_started)
                    {
                        try
                        {
                            // Environment and settings must be loaded before the thread starts,
                            // because the loop reads BASELINE_WAIT_LENGTH_SECONDS and
                            // POLL_FREQUENCY_SECONDS.
                            SetEnvironmentLevel();
                            LoadSettings();

                            // Marked as a background thread so it does not keep the process alive
                            // at shutdown.
                            _perfMonitorThread = new Thread(PerfMonitorLoop)
                            {
                                IsBackground = true
                            };

                            if (_perfMonitorThread != null && _perfMonitorThread.ThreadState.HasFlag(System.Threading.ThreadState.Unstarted))
                            {
                                _perfMonitorThread.Start();
                            }
                            else
                            {
                                Logger.Error("The perf monitor thread has not been initialized or was already started. This indicates a likely bug in perf monitor's initialization and startup logic.");
                            }

                            _started = true;
                        }
                        catch (Exception ex)
                        {
                            // On failure _started stays false, so a later Start call will try
                            // again.
                            Logger.Warn("The PerfMonitor encountered an error on startup.", ex);
                        }
                    }

                    return _started;
                }
            }
            finally
            {
                Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
            }
        }

        private static Thread _perfMonitorThread;
        /// <summary>
        /// Body of the monitor thread; any exception ends it for the life of the process, because
        /// _started stays true and Start will not relaunch it.
        /// </summary>
        private static void PerfMonitorLoop()
        {
            Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin");

            try
            {
                // Wait before taking our first reading.
                // This should help offset some of threading spikes that tend to happen when app pools spin up.
                Thread.Sleep(BASELINE_WAIT_LENGTH_SECONDS * 1000);

                // Rule sets come from CounterRuleSet.GetCountersToMonitorFromAppConfig; an empty
                // list ends the thread after a warning.
                List<CounterRuleSet> countersToMonitor = CounterRuleSet.GetCountersToMonitorFromAppConfig();

                Dictionary<Tuple<string, string>, Tuple<CounterRuleSet, PerformanceCounter>> counterDictionary = new Dictionary<Tuple<string, string>, Tuple<CounterRuleSet, PerformanceCounter>>();

                if (countersToMonitor.Count > 0)
                {
                    counterDictionary = GetCounterDictionary(countersToMonitor);
                }
                else
                {
                    Logger.Warn("The PerfMonitorLoop was started, but no performance counters are configured to monitor. Will exit the PerfMonitor. If this is an error, make sure your counters are defined with the correct tag/value syntax and the correct appSetting key prefix.");
                    return;
                }

                // Runs until an exception: sample every counter, trim the histories, then sleep
                // for the poll interval.
                while (true)
                {
                    // Take a value reading for every counter and its ruleset
                    PopulateStatistics(counterDictionary);

                    TrimHistory();

                    Thread.Sleep(POLL_FREQUENCY_SECONDS * 1000);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("The perf monitor loop encountered an exception and is stopping.", ex);
                return;
            }
            finally
            {
                Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
            }
        }
                
        /// <summary>
        /// For each counter, the method finds the last history, takes a new reading, chains a new
        /// CounterHistory from the previous one, appends it with a UTC timestamp, logs it, and
        /// evaluates the rule set against it.
        /// </summary>
        private static void PopulateStatistics(Dictionary<Tuple<string, string>, Tuple<CounterRuleSet, PerformanceCounter>> counterDictionary)
        {
            Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin");

            try
            {
                foreach (Tuple<CounterRuleSet, PerformanceCounter> counter in counterDictionary.Values)
                {
                    // Lookup the counter and record

                    Tuple<DateTime, CounterHistory> previousHistory = null;
                    // On the first sample for a rule set there is no previous entry, so
                    // MakeHistory is seeded with a CounterHistory whose StartingValue is the
                    // current reading; a first reading of 42 seeds StartingValue 42.
                    if (statsHistory.ContainsKey(counter.Item1))
                    {
                        // Grab the most recent rule set history
                        previousHistory = statsHistory[counter.Item1].LastOrDefault();
                    }
                    else
                    {
                        // There's no history, so start fresh
                        statsHistory[counter.Item1] = new List<Tuple<DateTime, CounterHistory>>();
                    }

                    // Store the time now
                    DateTime timeStampNow = DateTime.UtcNow;

                    // Take the next value reading for this counter rule set
                    double nextValueForCounterRuleSet = (double)counter.Item2.NextValue();

                    // Create a new history based on the last one
                    CounterHistory newHistory = CounterHistory.MakeHistory(previousHistory == null ? new CounterHistory { StartingValue = nextValueForCounterRuleSet } : previousHistory.Item2, nextValueForCounterRuleSet);

                    // Record the new history
                    statsHistory[counter.Item1].Add(new Tuple<DateTime, CounterHistory>(timeStampNow, newHistory));

                    // Comma-separated record tagged ##Counter_Update##, carrying process,
                    // category, counter name, timestamp and the history's own CSV fields.
                    Logger.Info($"##Counter_Update##,{_myProcessName},{counter.Item1.Category},{counter.Item1.Name},{timeStampNow}, {newHistory.ToCsvString()}");

                    // Apply the rule set now that the counter has taken new stats and record history accordingly
                    ApplyRuleset(counter.Item1, newHistory);
                }
            }
            finally
            {
                Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
            }
        }
        
        /// <summary>
        /// Compares each of the four threshold states before and after evaluating the new history,
        /// and logs only the states that changed.
        /// </summary>
        private static void ApplyRuleset(CounterRuleSet ruleSet, CounterHistory history)
        {
            Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin");

            try
            {
                // Previous states are captured before the Is*Tripped calls, so a counter that
                // stays in Warn across cycles is logged once, on entry.
                Threshold previousLow_Tripped = ruleSet.Low_Tripped;
                Threshold previousHigh_Tripped = ruleSet.High_Tripped;
                Threshold previousGrowth_Tripped = ruleSet.Growth_Tripped;
                Threshold previousShrink_Tripped = ruleSet.Shrink_Tripped;

                Threshold nextLowThresholdBreached = ruleSet.IsLowTripped(history);
                Threshold nextHighThresholdBreached = ruleSet.IsHighTripped(history);
                Threshold nextGrowthThresholdBreached = ruleSet.IsGrowthTripped(history);
                Threshold nextShrinkThresholdBreached = ruleSet.IsShrinkTripped(history);

                if (previousLow_Tripped != nextLowThresholdBreached)
                {
                    // Only a change into Warn or Error logs; a change to any other Threshold value
                    // is silent.
                    switch(nextLowThresholdBreached)
                    {
                        case Threshold.Warn:
                            Logger.Warn(BelowThresholdMessage(ruleSet, history.LatestValue));
                            break;
                        case Threshold.Error:
                            // In production, an Error crossing is logged at Warn with
                            // PRODUCTION_CAVEAT_MESSAGE appended.
                            if (!_environmentLevel.HasFlag(Environment.Production))
                            {
                                Logger.Error(BelowThresholdMessage(ruleSet, history.LatestValue));
                            }
                            else
                            {
                                Logger.Warn($"{BelowThresholdMessage(ruleSet, history.LatestValue)} {PRODUCTION_CAVEAT_MESSAGE}");
                            }
                            break;
                    }
                }

                if (previousHigh_Tripped != nextHighThresholdBreached)
                {
                    switch (nextHighThresholdBreached)
                    {
                        case Threshold.Warn:
                            Logger.Warn(AboveThresholdMessage(ruleSet, history.LatestValue));
                            break;
                        case Threshold.Error:

                            if (!_environmentLevel.HasFlag(Environment.Production))
                            {
                                Logger.Error(AboveThresholdMessage(ruleSet, history.LatestValue));
                            }
                            else
                            {
                                Logger.Warn($"{AboveThresholdMessage(ruleSet, history.LatestValue)} {PRODUCTION_CAVEAT_MESSAGE}");
                            }
                            break;
                    }
                }

                if (previousGrowth_Tripped != nextGrowthThresholdBreached)
                {
                    switch (nextGrowthThresholdBreached)
                    {
                        case Threshold.Warn:
                            Logger.Warn(GrowthThresholdMessage(ruleSet, history.StartingValue, history.LatestValue));
                            break;
                        case Threshold.Error:

                            if (!_environmentLevel.HasFlag(Environment.Production))
                            {
                                Logger.Error(GrowthThresholdMessage(ruleSet, history.StartingValue, history.LatestValue));
                            }
                            else
                            {
                                Logger.Warn($"{GrowthThresholdMessage(ruleSet, history.StartingValue, history.LatestValue)} {PRODUCTION_CAVEAT_MESSAGE}");
                            }
                            break;
                    }
                }

                if (previousShrink_Tripped != nextShrinkThresholdBreached)
                {
                    switch (nextShrinkThresholdBreached)
                    {
                        case Threshold.Warn:
                            Logger.Warn(ShrinkThresholdMessage(ruleSet, history.StartingValue, history.LatestValue));
                            break;
                        case Threshold.Error:
                            if (!_environmentLevel.HasFlag(Environment.Production))
                            {
                                Logger.Error(ShrinkThresholdMessage(ruleSet, history.StartingValue, history.LatestValue));
                            }
                            else
                            {
                                Logger.Warn($"{ShrinkThresholdMessage(ruleSet, history.StartingValue, history.LatestValue)} {PRODUCTION_CAVEAT_MESSAGE}");
                            }
                            break;
                    }
                }
            }
            finally
            {
                Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
            }
        }

        #region Threshold messages

        /// <summary>
        /// Low and high messages report the latest value alongside the rule set's warn and error
        /// limits.
        /// </summary>
        private static string BelowThresholdMessage(CounterRuleSet ruleSet, double value)
        {
            return $"Counter with category={ruleSet.Category}, name={ruleSet.Name}, process={_myProcessName} is below a configured threshold. Current value is: {value}. Thresholds are: warn={ruleSet.Low_Warn}, error={ruleSet.Low_Error}";
        }

        private static string AboveThresholdMessage(CounterRuleSet ruleSet, double value)
        {
            return $"Counter with category={ruleSet.Category}, name={ruleSet.Name}, process={_myProcessName} is above a configured threshold. Current value is: {value}. Thresholds are: warn={ruleSet.High_Warn}, error={ruleSet.High_Error}";
        }

        /// <summary>
        /// Growth and shrink messages also report the starting value and print the limits with an
        /// "x" suffix, as multipliers.
        /// </summary>
        private static string GrowthThresholdMessage(CounterRuleSet ruleSet, double startingValue, double value)
        {
            return $"Counter with category={ruleSet.Category}, name={ruleSet.Name}, process={_myProcessName} has grown above a configured threshold. Starting value was: {startingValue}, Current value is: {value}. Thresholds are: warn={ruleSet.Growth_Warn}x, error={ruleSet.Growth_Error}x";
        }

        private static string ShrinkThresholdMessage(CounterRuleSet ruleSet, double startingValue, double value)
        {
            return $"Counter with category={ruleSet.Category}, name={ruleSet.Name}, process={_myProcessName} has shrunk more than a configured threshold. Starting value was: {startingValue}, Current value is: {value}. Thresholds are: warn={ruleSet.Shrink_Warn}x, error={ruleSet.Shrink_Error}x";
        }

        #endregion Threshold messages

        /// <summary>
        /// Removes at most the oldest entry per list on each call; since each cycle adds one entry
        /// per counter, each list settles at MAX_HISTORIES_TO_STORE: with 10, the eleventh entry
        /// brings the count to 11 and the trim cuts it back to 10.
        /// </summary>
        private static void TrimHistory()
        {
            Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin");

            try
            {
                foreach (CounterRuleSet counterRuleSet in statsHistory.Keys)
                {
                    List<Tuple<DateTime, CounterHistory>> historyList = statsHistory[counterRuleSet];

                    if (historyList.Count > MAX_HISTORIES_TO_STORE)
                    {
                        historyList.RemoveAt(0);
                    }
                }
            }
            finally
            {
                Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
            }
        }
        
        /// <summary>
        /// Builds one read-only counter per unique (Category, Name) pair; the first rule set for a
        /// pair wins, and pairs whose counter cannot be created are skipped with a warning.
        /// </summary>
        private static Dictionary<Tuple<string, string>, Tuple<CounterRuleSet, PerformanceCounter>> GetCounterDictionary(List<CounterRuleSet> counterList)
        {
            Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin");

            try
            {
                Dictionary<Tuple<string, string>, Tuple<CounterRuleSet, PerformanceCounter>> counterDictionary = new Dictionary<Tuple<string, string>, Tuple<CounterRuleSet, PerformanceCounter>>();
                foreach (CounterRuleSet ruleSet in counterList)
                {
                    Tuple<string, string> key = new Tuple<string, string>(ruleSet.Category, ruleSet.Name);
                    if (counterDictionary.ContainsKey(key))
                    {
                        Logger.Info($"Found duplicate ruleset for counter: category={ruleSet.Category}, name={ruleSet.Name}. Skipping this ruleset. Only a single ruleset is allowed per counter.");
                        continue;
                    }
                

                    PerformanceCounter performanceCounter = null;

                    try
                    {
                        // The instance name is the current process name and the last argument
                        // opens the counter read-only.
                        performanceCounter = new PerformanceCounter(ruleSet.Category, ruleSet.Name, _myProcessName, true);
                        // Calculated counters return 0 on their first NextValue because they need
                        // two samples, so this discarded read makes the first recorded value
                        // meaningful.
                        performanceCounter.NextValue(); // Take first throwaway reading
                        counterDictionary.Add(key, new Tuple<CounterRuleSet, PerformanceCounter>(ruleSet, performanceCounter));
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn($"Unable to find performance counter. category={ruleSet.Category}, name={ruleSet.Name}, processName={_myProcessName}. Skipping this ruleset.", ex);
                    }
                }

                return counterDictionary;
            }
            finally
            {
                Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
            }
        }
    }
}
