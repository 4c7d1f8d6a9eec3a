/*
 * Accumulates statistics for one series of numeric samples. MakeHistory takes the previous history
 * by value and returns a new one. That new history carries StartingValue forward, moves
 * LatestValue into PreviousValue, and updates the delta, the relative change, a running sum capped
 * at double.MaxValue, the sample count and the mean. ToCsvString writes the eight fields as one
 * comma-separated line.
 */
using Telsarel.Libraries.Logging;

namespace Telsarel.Libraries.Monitoring
{
    public struct CounterHistory
    {
        private static readonly ILog Logger = LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );

        public double StartingValue;
        public double PreviousValue;
        public double LatestValue;
        public double Delta;
        public double PercentageDelta;
        public double RunningSum;
        public int TotalSamples;
        public double Average;

        public string ToCsvString()
        {
            // Columns follow field declaration order, and the doubles are formatted with the
            // current culture.
            return string.Format( "{0},{1},{2},{3},{4},{5},{6},{7}",
                                  this.StartingValue,
                                  this.PreviousValue,
                                  this.LatestValue,
                                  this.Delta,
                                  this.PercentageDelta,
                                  this.RunningSum,
                                  this.TotalSamples,
                                  this.Average );
        }


        public static CounterHistory MakeHistory( CounterHistory history, double currentValue )
        {
            Logger.Info( $"{System.Reflection.MethodBase.GetCurrentMethod().Name}: Begin" );

            try
            {
                // Caps the sum instead of letting it grow to infinity: with RunningSum 10 and
                // value 5 the test MaxValue - 10 > 5 holds, so the sum becomes 15.
                double tempRunningSum = double.MaxValue - history.RunningSum > currentValue
                                            ? history.RunningSum + currentValue
                                            : double.MaxValue;

                // PercentageDelta is a fraction: going from 50 to 60 gives 0.2, and a previous
                // value of 0 gives 0 instead of a division by zero. StartingValue is only copied,
                // so it has to be set in the first history passed in; starting from a default
                // history it stays 0.
                return new CounterHistory()
                {
                    StartingValue    = history.StartingValue,
                    PreviousValue    = history.LatestValue,
                    LatestValue      = currentValue,
                    Delta            = currentValue - history.LatestValue,
                    PercentageDelta  = history.LatestValue == 0.0 ? 0.0 : (currentValue - history.LatestValue) / history.LatestValue,
                    RunningSum       = tempRunningSum,
                    TotalSamples     = history.TotalSamples + 1,
                    Average          = tempRunningSum / (history.TotalSamples + 1)
                };
            }
            finally
            {
                Logger.Info( $"{System.Reflection.MethodBase.GetCurrentMethod().Name}: End" );
            }
        }
    }
}
