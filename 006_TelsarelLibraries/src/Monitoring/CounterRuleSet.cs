/*
 * Holds one monitored counter's identity and eight limits, and decides whether a sampled history
 * breaches them. GetCountersToMonitorFromAppConfig reads every appSettings entry whose key has the
 * counter prefix and hands each value to TryParse, keeping only the rules that parse. A rule
 * string is a run of tag=value; pairs: category and name are required, and a missing limit stays
 * 0, which the checks treat as disabled. The four Is...Tripped methods compare a CounterHistory
 * with the limits and store the outcome in per-instance state, so a rule must be reused across
 * samples for a trip to be remembered.
 */
using Telsarel.Libraries.Logging;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text.RegularExpressions;

namespace Telsarel.Libraries.Monitoring
{
    public class CounterRuleSet
    {
        private static readonly ILog Logger = LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );

        #region Parsing Components

        /// <summary>
        /// Matched with a case-sensitive StartsWith against appSettings keys, so keys such as
        /// PerfMonitor:Counter1 and PerfMonitor:Counter2 each define one rule.
        /// </summary>
        public const string CounterAppSettingPrefix = "PerfMonitor:Counter";

        /// <summary>
        /// Each tag is found as tag=value; anywhere in the rule string, so every field, the last
        /// one included, must end with a semicolon. For example,
        /// category=MyCategory;name=MyCounter;high_warn=80; sets only High_Warn.
        /// </summary>
        public const string CATEGORY_TAG = "category";
        public const string NAME_TAG = "name";

        /// <summary>
        /// Low and high limits are compared directly with the latest sample.
        /// </summary>
        public const string LOW_WARN_TAG = "low_warn";
        public const string LOW_ERROR_TAG = "low_error";
        public const string HIGH_WARN_TAG = "high_warn";
        public const string HIGH_ERROR_TAG = "high_error";

        /// <summary>
        /// Growth and shrink limits are fractions of the starting value, so 0.25 means a 25 percent
        /// change.
        /// </summary>
        public const string GROWTH_WARN_TAG = "growth_warn";
        public const string GROWTH_ERROR_TAG = "growth_error";
        public const string SHRINK_WARN_TAG = "shrink_warn";
        public const string SHRINK_ERROR_TAG = "shrink_error";

        #endregion Parsing Components

        #region Settings from config

        /// <summary>
        /// Category and name keep the casing written in the config, unlike the limit strings, which
        /// are lowercased while parsing.
        /// </summary>
        public string Category;
        public string Name;

        /// <summary>
        /// A value of 0 switches the matching check off, so an actual limit of exactly zero cannot
        /// be expressed.
        /// </summary>
        public double High_Warn;
        public double High_Error;
        public double Low_Warn;
        public double Low_Error;

        public double Growth_Warn;
        public double Growth_Error;
        public double Shrink_Warn;
        public double Shrink_Error;
        #endregion Settings from config

        #region Local state

        /// <summary>
        /// Holds the latched result of the matching Is...Tripped method; nothing in this class sets
        /// it back to None after the constructor.
        /// </summary>
        internal Threshold Low_Tripped { get; private set; }
        internal Threshold High_Tripped { get; private set; }
        internal Threshold Growth_Tripped { get; private set; }
        internal Threshold Shrink_Tripped { get; private set; }

        #endregion Local state

        /// <summary>
        /// TryParse builds rules through this constructor via its object initializer, so parsed
        /// rules also start untripped.
        /// </summary>
        public CounterRuleSet()
        {
            this.Low_Tripped = Threshold.None;
            this.High_Tripped = Threshold.None;
            this.Growth_Tripped = Threshold.None;
            this.Shrink_Tripped = Threshold.None;
        }

        /// <summary>
        /// Returns an empty list, after logging, when no key has the prefix. Each call builds fresh
        /// rules, so every rule returned starts with no trip state.
        /// </summary>
        public static List<CounterRuleSet> GetCountersToMonitorFromAppConfig()
        {
            Logger.Info( $"{System.Reflection.MethodBase.GetCurrentMethod().Name}: Begin" );

            try
            {
                var results = new List<CounterRuleSet>();

                var appSettingsKeys = ConfigurationManager.AppSettings.AllKeys;
                if ( appSettingsKeys == null ) { return results; }

                // temp is a lazy query, so Count() and the foreach each run the filter over the
                // keys; results keep the order of AllKeys.
                var temp = appSettingsKeys.Where( s => s.StartsWith( CounterAppSettingPrefix ) );
                if ( temp.Count() > 0 )
                {
                    foreach ( var key in temp )
                    {
                        Logger.Info( $"Processing key: {key}" );
                    
                        CounterRuleSet crs;
                        var value = ConfigurationManager.AppSettings[key];

                        Logger.Info( $"Processing key: {key}, value: {value}" );

                        // A value that fails to parse is logged and skipped, so the returned list
                        // can be shorter than the number of matching keys, or empty.
                        if ( TryParse( value, out crs ) )
                        {
                            if( Logger.IsDebugEnabled ) { Logger.Debug( "Parse succeeded." ); }
                            results.Add( crs );
                        }
                        else
                        {
                            Logger.Warn( $"There was a problem parsing one of the counters (key=\"{key}\", value=\"{value}\") listed in the App/Web.config file for performance monitoring. Will skip this counter and continue." );
                        }
                    }
                }
                else
                {
                    Logger.Info( $"Found no counters that start with the CounterAppSettingPrefix, prefix=\"{CounterAppSettingPrefix}\"" );
                }

                return results;
            }
            finally
            {
                Logger.Info( $"{System.Reflection.MethodBase.GetCurrentMethod().Name}: End" );
            }
        }


        public static bool TryParse( string s, out CounterRuleSet result )
        {
            Logger.Info( $"{System.Reflection.MethodBase.GetCurrentMethod().Name}: Begin" );

            try
            {
                // The lazy .*? stops at the first semicolon after the tag, and IgnoreCase accepts
                // any tag casing. An absent tag gives an empty Value rather than null. A null s
                // makes Regex.Match throw, and the catch below turns that into false.
                var categoryTag = Regex.Match( s, $"{CATEGORY_TAG}=.*?;", RegexOptions.IgnoreCase ).Value;
                var nameTag = Regex.Match( s, $"{NAME_TAG}=.*?;", RegexOptions.IgnoreCase ).Value;

                // Limit strings are lowercased so that the case-sensitive Replace below removes
                // the tag whatever casing the config used.
                var lowWarnTag = Regex.Match( s, $"{LOW_WARN_TAG}=.*?;", RegexOptions.IgnoreCase ).Value.ToLower();
                var lowErrorTag = Regex.Match( s, $"{LOW_ERROR_TAG}=.*?;", RegexOptions.IgnoreCase ).Value.ToLower();
                var highWarnTag = Regex.Match( s, $"{HIGH_WARN_TAG}=.*?;", RegexOptions.IgnoreCase ).Value.ToLower();
                var highErrorTag = Regex.Match( s, $"{HIGH_ERROR_TAG}=.*?;", RegexOptions.IgnoreCase ).Value.ToLower();

                var growthWarnTag = Regex.Match( s, $"{GROWTH_WARN_TAG}=.*?;", RegexOptions.IgnoreCase ).Value.ToLower();
                var growthErrorTag = Regex.Match( s, $"{GROWTH_ERROR_TAG}=.*?;", RegexOptions.IgnoreCase ).Value.ToLower();
                var shrinkWarnTag = Regex.Match( s, $"{SHRINK_WARN_TAG}=.*?;", RegexOptions.IgnoreCase ).Value.ToLower();
                var shrinkErrorTag = Regex.Match( s, $"{SHRINK_ERROR_TAG}=.*?;", RegexOptions.IgnoreCase ).Value.ToLower();

                // Logs each raw match, semicolon included, before any cleanup, which shows which
                // tags the regex actually found.
                Logger.Debug( $"{CATEGORY_TAG} extracted: {categoryTag}" );
                Logger.Debug( $"{NAME_TAG} extracted: {nameTag}" );

                Logger.Debug( $"{LOW_WARN_TAG} extracted: {lowWarnTag}" );
                Logger.Debug( $"{LOW_ERROR_TAG} extracted: {lowErrorTag}" );
                Logger.Debug( $"{HIGH_WARN_TAG} extracted: {highWarnTag}" );
                Logger.Debug( $"{HIGH_ERROR_TAG} extracted: {highErrorTag}" );

                Logger.Debug( $"{GROWTH_WARN_TAG} extracted: {growthWarnTag}" );
                Logger.Debug( $"{GROWTH_ERROR_TAG} extracted: {growthErrorTag}" );
                Logger.Debug( $"{SHRINK_WARN_TAG} extracted: {shrinkWarnTag}" );
                Logger.Debug( $"{SHRINK_ERROR_TAG} extracted: {shrinkErrorTag}" );

                // Strips the leading tag=, so for example high_warn=80; becomes 80; before the
                // semicolon is removed.
                categoryTag     = string.IsNullOrWhiteSpace( categoryTag    ) ? string.Empty : categoryTag.Replace( $"{CATEGORY_TAG}=", string.Empty );
                nameTag         = string.IsNullOrWhiteSpace( nameTag        ) ? string.Empty : nameTag.Replace( $"{NAME_TAG}=", string.Empty );
                
                lowWarnTag      = string.IsNullOrWhiteSpace( lowWarnTag     ) ? string.Empty : lowWarnTag.Replace( $"{LOW_WARN_TAG}=", string.Empty );
                lowErrorTag     = string.IsNullOrWhiteSpace( lowErrorTag    ) ? string.Empty : lowErrorTag.Replace( $"{LOW_ERROR_TAG}=", string.Empty );
                highWarnTag     = string.IsNullOrWhiteSpace( highWarnTag    ) ? string.Empty : highWarnTag.Replace( $"{HIGH_WARN_TAG}=", string.Empty );
                highErrorTag    = string.IsNullOrWhiteSpace( highErrorTag   ) ? string.Empty : highErrorTag.Replace( $"{HIGH_ERROR_TAG}=", string.Empty );
                
                growthWarnTag   = string.IsNullOrWhiteSpace( growthWarnTag  ) ? string.Empty : growthWarnTag.Replace( $"{GROWTH_WARN_TAG}=", string.Empty );
                growthErrorTag  = string.IsNullOrWhiteSpace( growthErrorTag ) ? string.Empty : growthErrorTag.Replace( $"{GROWTH_ERROR_TAG}=", string.Empty );
                shrinkWarnTag   = string.IsNullOrWhiteSpace( shrinkWarnTag  ) ? string.Empty : shrinkWarnTag.Replace( $"{SHRINK_WARN_TAG}=", string.Empty );
                shrinkErrorTag  = string.IsNullOrWhiteSpace( shrinkErrorTag ) ? string.Empty : shrinkErrorTag.Replace( $"{SHRINK_ERROR_TAG}=", string.Empty );

                // Category and name are required; these throws are caught below, so the caller
                // only sees false.
                if ( string.IsNullOrWhiteSpace( categoryTag ) ) { throw new ArgumentException( $"unable to parse category from string: {s}" );  }
                if ( string.IsNullOrWhiteSpace( nameTag ) )     { throw new ArgumentException( $"unable to parse name from string: {s}" ); }

                if( Logger.IsDebugEnabled ) { Logger.Debug( $"Found category: {categoryTag}, name: {nameTag}" ); }

                // Removes the terminating semicolon, turning 80; into 80; empty tags stay empty.
                categoryTag     = string.IsNullOrWhiteSpace( categoryTag    ) ? string.Empty : categoryTag.Replace( ";", string.Empty );
                nameTag         = string.IsNullOrWhiteSpace( nameTag        ) ? string.Empty : nameTag.Replace( ";", string.Empty );
                
                lowWarnTag      = string.IsNullOrWhiteSpace( lowWarnTag     ) ? string.Empty : lowWarnTag.Replace( ";", string.Empty );
                lowErrorTag     = string.IsNullOrWhiteSpace( lowErrorTag    ) ? string.Empty : lowErrorTag.Replace( ";", string.Empty );
                highWarnTag     = string.IsNullOrWhiteSpace( highWarnTag    ) ? string.Empty : highWarnTag.Replace( ";", string.Empty );
                highErrorTag    = string.IsNullOrWhiteSpace( highErrorTag   ) ? string.Empty : highErrorTag.Replace( ";", string.Empty );
                
                growthWarnTag   = string.IsNullOrWhiteSpace( growthWarnTag  ) ? string.Empty : growthWarnTag.Replace( ";", string.Empty );
                growthErrorTag  = string.IsNullOrWhiteSpace( growthErrorTag ) ? string.Empty : growthErrorTag.Replace( ";", string.Empty );
                shrinkWarnTag   = string.IsNullOrWhiteSpace( shrinkWarnTag  ) ? string.Empty : shrinkWarnTag.Replace( ";", string.Empty );
                shrinkErrorTag  = string.IsNullOrWhiteSpace( shrinkErrorTag ) ? string.Empty : shrinkErrorTag.Replace( ";", string.Empty );

                Logger.Debug( $"{CATEGORY_TAG} parsed: {categoryTag}" );
                Logger.Debug( $"{NAME_TAG} parsed: {nameTag}" );

                Logger.Debug( $"{LOW_WARN_TAG} parsed: {lowWarnTag}" );
                Logger.Debug( $"{LOW_ERROR_TAG} parsed: {lowErrorTag}" );
                Logger.Debug( $"{HIGH_WARN_TAG} parsed: {highWarnTag}" );
                Logger.Debug( $"{HIGH_ERROR_TAG} parsed: {highErrorTag}" );

                Logger.Debug( $"{GROWTH_WARN_TAG} parsed: {growthWarnTag}" );
                Logger.Debug( $"{GROWTH_ERROR_TAG} parsed: {growthErrorTag}" );
                Logger.Debug( $"{SHRINK_WARN_TAG} parsed: {shrinkWarnTag}" );
                Logger.Debug( $"{SHRINK_ERROR_TAG} parsed: {shrinkErrorTag}" );

                // Defaults of 0 stand for an absent limit, which the Is...Tripped methods skip.
                double lowWarnD   = 0.0d;
                double lowErrorD  = 0.0d;
                double highWarnD  = 0.0d;
                double highErrorD = 0.0d;

                double growthWarnD   = 0.0d;
                double growthErrorD  = 0.0d;
                double shrinkWarnD   = 0.0d;
                double shrinkErrorD  = 0.0d;

                // A limit that is present must parse as a double under the current culture; if any
                // one fails, the exception rejects the whole rule, not just that limit.
                if ( !string.IsNullOrWhiteSpace( lowWarnTag )   && !double.TryParse( lowWarnTag,    out lowWarnD ) )     { throw new ArgumentException( $"unable to parse: {LOW_WARN_TAG}, value={lowWarnTag}" ); }
                if ( !string.IsNullOrWhiteSpace( lowErrorTag )  && !double.TryParse( lowErrorTag,   out lowErrorD ) )    { throw new ArgumentException( $"unable to parse: {LOW_ERROR_TAG}, value={lowErrorTag}" ); }
                if ( !string.IsNullOrWhiteSpace( highWarnTag )  && !double.TryParse( highWarnTag,   out highWarnD ) )    { throw new ArgumentException( $"unable to parse: {HIGH_WARN_TAG}, value={highWarnTag}" ); }
                if ( !string.IsNullOrWhiteSpace( highErrorTag ) && !double.TryParse( highErrorTag,  out highErrorD ) )   { throw new ArgumentException( $"unable to parse: {HIGH_ERROR_TAG}, value={highErrorTag}" ); }

                if ( !string.IsNullOrWhiteSpace( growthWarnTag )    && !double.TryParse( growthWarnTag,     out growthWarnD ) )     { throw new ArgumentException( $"unable to parse: {GROWTH_WARN_TAG}, value={growthWarnTag}" ); }
                if ( !string.IsNullOrWhiteSpace( growthErrorTag )   && !double.TryParse( growthErrorTag,    out growthErrorD ) )    { throw new ArgumentException( $"unable to parse: {GROWTH_ERROR_TAG}, value={growthErrorTag}" ); }
                if ( !string.IsNullOrWhiteSpace( shrinkWarnTag )    && !double.TryParse( shrinkWarnTag,     out shrinkWarnD ) )     { throw new ArgumentException( $"unable to parse: {SHRINK_WARN_TAG}, value={shrinkWarnTag}" ); }
                if ( !string.IsNullOrWhiteSpace( shrinkErrorTag )   && !double.TryParse( shrinkErrorTag,    out shrinkErrorD ) )    { throw new ArgumentException( $"unable to parse: {SHRINK_ERROR_TAG}, value={shrinkErrorTag}" ); }

                // Only category, name and the eight limits come from the string; the Tripped state
                // comes from the constructor.
                result = new CounterRuleSet()
                {
                    Category     = categoryTag,
                    Name         = nameTag,

                    Low_Warn     = lowWarnD,
                    Low_Error    = lowErrorD,
                    High_Warn    = highWarnD,
                    High_Error   = highErrorD,

                    Growth_Warn  = growthWarnD,
                    Growth_Error = growthErrorD,
                    Shrink_Warn  = shrinkWarnD,
                    Shrink_Error = shrinkErrorD,
                };

                Logger.Info( $"Parsed result: {LogFormatter.ToLog( result )}" );

                return true;
            }
            catch ( Exception ex )
            {
                // Any exception raised while parsing ends here: result is set to null and false is
                // returned, so callers never see the exception itself.
                Logger.Warn( "An error occurred attempting to parse a counter to monitor. Make sure all fields in the format string end with a semi-colon.", ex );
                result = null;
                return false;
            }
            finally
            {
                Logger.Info( $"{System.Reflection.MethodBase.GetCurrentMethod().Name}: End" );
            }
        }

        /// <summary>
        /// Trips when the latest sample is strictly below a limit; for example, Low_Warn 10 with
        /// LatestValue 9.5 sets Warn. Each check runs only when its limit is non-zero and the
        /// stored state lacks that flag, and the state is assigned rather than combined with
        /// earlier flags.
        /// </summary>
        internal Threshold IsLowTripped( CounterHistory history )
        {
            Logger.Info( $"{System.Reflection.MethodBase.GetCurrentMethod().Name}: Begin" );

            try
            {
                if ( this.Low_Error   != 0 && !this.Low_Tripped.HasFlag( Threshold.Error ) && history.LatestValue < this.Low_Error ) { this.Low_Tripped = Threshold.Error; }
                if ( this.Low_Warn    != 0 && !this.Low_Tripped.HasFlag( Threshold.Warn  ) && history.LatestValue < this.Low_Warn )  { this.Low_Tripped = Threshold.Warn; }
            
                // Returns the stored state, so a rule that tripped earlier still reports it even
                // when the current sample is back within limits.
                return this.Low_Tripped;
            }
            finally
            {
                Logger.Info( $"{System.Reflection.MethodBase.GetCurrentMethod().Name}: End" );
            }
        }

        /// <summary>
        /// Mirrors IsLowTripped but trips when the latest sample is strictly above a non-zero
        /// limit; for example, High_Error 95 with LatestValue 97 sets Error, and the result stays
        /// in High_Tripped.
        /// </summary>
        internal Threshold IsHighTripped( CounterHistory history )
        {
            Logger.Info( $"{System.Reflection.MethodBase.GetCurrentMethod().Name}: Begin" );

            try
            {
                if ( this.High_Error  != 0 && !this.High_Tripped.HasFlag( Threshold.Error ) && history.LatestValue > this.High_Error ) { this.High_Tripped = Threshold.Error; }
                if ( this.High_Warn   != 0 && !this.High_Tripped.HasFlag( Threshold.Warn  ) && history.LatestValue > this.High_Warn ) { this.High_Tripped = Threshold.Warn; }

                return this.High_Tripped;
            }
            finally
            {
                Logger.Info( $"{System.Reflection.MethodBase.GetCurrentMethod().Name}: End" );
            }
        }

        internal Threshold IsGrowthTripped( CounterHistory history )
        {
            Logger.Info( $"{System.Reflection.MethodBase.GetCurrentMethod().Name}: Begin" );

            try
            {
                // Growth is |Latest / Starting| - 1: a start of 100 and a latest of 130 give 0.3,
                // which exceeds a Growth_Warn of 0.25. Because of the absolute value, a latest of
                // -130 also gives 0.3. A zero starting value skips both checks.
                if ( this.Growth_Error != 0.0 && Math.Abs( history.StartingValue ) > 0.0 && !this.Growth_Tripped.HasFlag( Threshold.Error ) && (Math.Abs( history.LatestValue / history.StartingValue ) - 1.0) > this.Growth_Error ) { this.Growth_Tripped = Threshold.Error; }
                if ( this.Growth_Warn  != 0.0 && Math.Abs( history.StartingValue ) > 0.0 && !this.Growth_Tripped.HasFlag( Threshold.Warn ) && (Math.Abs( history.LatestValue / history.StartingValue ) - 1.0) > this.Growth_Warn ) { this.Growth_Tripped = Threshold.Warn; }

                // With a growth limit set but a zero start, no ratio can be formed, so this sample
                // cannot trip the rule; the case is only logged, and that happens on every such
                // call.
                if( this.Growth_Warn != 0.0 || this.Growth_Error != 0.0 )
                {
                    if( history.StartingValue == 0.0 )
                    {
                        Logger.Info( $"There is a Growth threshold, but the starting value is zero. Unable to complete any calculation. category={this.Category}, name={this.Name}" );
                    }
                }

                return this.Growth_Tripped;
            }
            finally
            {
                Logger.Info( $"{System.Reflection.MethodBase.GetCurrentMethod().Name}: End" );
            }
        }

        internal Threshold IsShrinkTripped( CounterHistory history )
        {
            Logger.Info( $"{System.Reflection.MethodBase.GetCurrentMethod().Name}: Begin" );

            try
            {
                // Shrink is 1 - |Latest / Starting|: a start of 100 and a latest of 60 give 0.4,
                // which exceeds a Shrink_Warn of 0.3. Growth makes the value negative, so a
                // positive limit is not reached. A zero start gives 0 here, and the Math.Abs guard
                // below also skips the checks.
                double percentageTaken = history.StartingValue == 0.0 ? 0.0 : 1.0d - Math.Abs( history.LatestValue / history.StartingValue );

                if ( this.Shrink_Error != 0.0 && Math.Abs( history.StartingValue ) > 0.0 && !this.Shrink_Tripped.HasFlag( Threshold.Error ) && percentageTaken > this.Shrink_Error ) { this.Shrink_Tripped = Threshold.Error; }
                if ( this.Shrink_Warn != 0.0 && Math.Abs( history.StartingValue ) > 0.0 && !this.Shrink_Tripped.HasFlag( Threshold.Warn ) && percentageTaken > this.Shrink_Warn ) { this.Shrink_Tripped = Threshold.Warn; }

                // Only logs; the zero-start case is already excluded from the checks above.
                if( this.Shrink_Warn != 0.0 || this.Shrink_Error != 0.0 )
                {
                    if( history.StartingValue == 0.0 )
                    {
                        Logger.Info( $"There is a Shrink threshold, but the starting value is zero. Unable to complete any calculation. category={this.Category}, name={this.Name}" );
                    }
                }

                return this.Shrink_Tripped;
            }
            finally
            {
                Logger.Info( $"{System.Reflection.MethodBase.GetCurrentMethod().Name}: End" );
            }
        }
    }
}
