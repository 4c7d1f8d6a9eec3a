/*
 * Extension helpers for DateTime. They convert a time into a named system time zone, with a
 * shortcut for Pacific time, and test whether an interval has passed since a timestamp. They also
 * subtract units by adding the negated amount. Time zone conversion always goes through UTC first
 * and logs on entry and exit.
 */
using System;
using Telsarel.Libraries.Logging;
using System.Reflection;

namespace Telsarel.Libraries.Dates
{
    public static class DateTimeExtensions
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// A Windows time zone ID. FindSystemTimeZoneById throws TimeZoneNotFoundException when the
        /// machine has no zone with this ID.
        /// </summary>
        public const string PACIFIC_STANDARD_TIME_NAME = "Pacific Standard Time";

        public static DateTime ToPacific(this DateTime d)
        {
            Logger.Info("Entering ToPacific.");
            try
            {
                return d.ToTimeZone(PACIFIC_STANDARD_TIME_NAME);
            }
            finally
            {
                Logger.Info("Leaving ToPacific.");
            }
        }

        public static DateTime ToTimeZone(this DateTime d, string timeZoneId)
        {
            Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin, Args: d: {d}, timeZoneId: {timeZoneId}");
            try
            {
                // ToUniversalTime treats Unspecified values as local time and leaves Utc values
                // unchanged. A UTC input converts directly, while an unspecified one is first
                // shifted by the machine's own offset.
                var u = d.ToUniversalTime();
                var t = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
                // Daylight saving is applied for the converted instant; for example, 12:00 UTC in
                // July gives 05:00 Pacific.
                var converted = TimeZoneInfo.ConvertTimeFromUtc(u, t);
                return converted;
            }
            finally
            {
                Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
            }
        }

        /// <summary>
        /// The overload is chosen by argument type: a double means minutes, an int seconds and a
        /// long milliseconds. HasElapsed(5.0) is five minutes, HasElapsed(5) five seconds and
        /// HasElapsed(5L) five milliseconds. Each compares against DateTime.UtcNow, so the
        /// timestamp should be in UTC. The comparison is strict, so exactly the interval returns
        /// false.
        /// </summary>
        public static bool HasElapsed(this DateTime lastEventTimestamp, double intervalMinutes)
        {
            var elapsed = (DateTime.UtcNow - lastEventTimestamp).TotalMinutes;
            var result = elapsed > intervalMinutes ? true : false;
            return result;
        }

        public static bool HasElapsed(this DateTime lastEventTimestamp, int intervalSeconds)
        {
            var elapsed = (DateTime.UtcNow - lastEventTimestamp).TotalSeconds;
            var result = elapsed > intervalSeconds ? true : false;
            return result;
        }

        public static bool HasElapsed(this DateTime lastEventTimestamp, long intervalMilliseconds)
        {
            var elapsed = (DateTime.UtcNow - lastEventTimestamp).TotalMilliseconds;
            var result = elapsed > intervalMilliseconds ? true : false;
            return result;
        }

        public static DateTime SubtractMilliseconds(this DateTime dateTime, int milliseconds)
        {
            // A negative argument moves forward in time; SubtractMilliseconds(-500) adds half a
            // second.
            var result = dateTime.AddMilliseconds(milliseconds * -1);
            return result;
        }

        public static DateTime SubtractSeconds(this DateTime dateTime, int seconds)
        {
            var result = dateTime.AddSeconds(seconds * -1);
            return result;
        }

        public static DateTime SubtractMinutes(this DateTime dateTime, int minutes)
        {
            var result = dateTime.AddMinutes(minutes * -1);
            return result;
        }

        public static DateTime SubtractHours(this DateTime dateTime, int hours)
        {
            var result = dateTime.AddHours(hours * -1);
            return result;
        }

        public static DateTime SubtractDays(this DateTime dateTime, int days)
        {
            // Fractional days are not possible here, since the argument is an int.
            var result = dateTime.AddDays(days * -1);
            return result;
        }

        public static DateTime SubtractMonths(this DateTime dateTime, int months)
        {
            // AddMonths clamps to the last valid day, so March 31 minus one month is February 28
            // or 29.
            var result = dateTime.AddMonths(months * -1);
            return result;
        }

        public static DateTime SubtractYears(this DateTime dateTime, int years)
        {
            // February 29 minus one year becomes February 28.
            var result = dateTime.AddYears(years * -1);
            return result;
        }        
    }
}
