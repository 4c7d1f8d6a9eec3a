/*
 * Retries a delegate with randomized exponential back-off. Each failure is stored and counted,
 * then the thread blocks for a random delay whose upper bound doubles with each failure. After
 * maxTries failures, the stored exceptions are thrown together in an AggregateException. A
 * NonRetryableException ends the loop at once, and its inner exception is rethrown instead.
 * TryExecuteWithThrottledRetry wraps the Action overload and returns the failure through an out
 * parameter.
 */
using Telsarel.Libraries.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Telsarel.Libraries.Reliability
{
    public static class MethodExecution
    {
        private static readonly ILog Logger = LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );

        /// <summary>
        /// One instance is shared by every call and supplies the jittered delays.
        /// </summary>
        private static Random random = new Random();

        public const int DEFAULT_MAX_RETRY = 3;
        public const int DEFAULT_MILLISECONDS_BETWEEN_TRIES = 1000;

        public static T ExecuteWithThrottledRetry<T>( Func<T> func, int maxTries = DEFAULT_MAX_RETRY, int startMillisecondsBetweenTries = DEFAULT_MILLISECONDS_BETWEEN_TRIES )
        {
            Logger.Info( $"{System.Reflection.MethodBase.GetCurrentMethod().Name}: Begin, Args: maxTries: {maxTries}, startMillisecondsBetweenTries: {startMillisecondsBetweenTries}" );

            // Only chooses the closing log line in the finally block; it is set to true before
            // each attempt and to false after a failure.
            bool retVal = true;

            try
            {
                int triesCount = 0;

                var listOfExceptions = new List<Exception>();
                // triesCount counts failures only; a maxTries of 0 or less skips the loop and
                // throws an AggregateException with no inner exceptions.
                while ( triesCount < maxTries )
                {
                    try
                    {
                        if( Logger.IsDebugEnabled ) { Logger.Debug( "Starting attempt to execute function." ); };
                        retVal = true;
                        var result = func.Invoke();
                        // Returning from inside the loop still runs the finally block, which logs
                        // success.
                        return result;
                    }
                    catch( NonRetryableException ex )
                    {
                        // Callers opt out of retrying by wrapping the real exception in
                        // NonRetryableException. Only its inner exception reaches the caller, and
                        // it is not added to the collected list.
                        Logger.Info( "A non-retryable exception occurred. Will leave retry loop.", ex.InnerException );
                        retVal = false;
                        throw ex.InnerException;
                    }
                    catch( Exception ex )
                    {
                        if( Logger.IsDebugEnabled ) { Logger.Debug( "An exception occurred.", ex ); }

                        retVal = false;
                        ++triesCount;

                        listOfExceptions.Add( ex );
                    }

                    if( Logger.IsDebugEnabled ) { Logger.Debug( "Sleeping before next retry." ); }
                    // The upper bound is start * 2^failures, capped at int.MaxValue before the
                    // cast. With 1000 ms, the wait after the first failure is 0 to 1999 ms and
                    // after the second 0 to 3999 ms. Wait() blocks the calling thread for that
                    // time.
                    Task.Delay( random.Next( (int) Math.Min( int.MaxValue, startMillisecondsBetweenTries * Math.Pow( 2, triesCount ) ) ) ).Wait();
                }

                throw new AggregateException( "All retries failed. See innerExceptions for the collection of exceptions that occurred.", listOfExceptions );
            }
            finally
            {
                if ( retVal )
                {
                    Logger.Info( $"Call succeeded." );
                }
                else
                {
                    Logger.Info( $"Call failed." );
                }

                Logger.Info( $"{System.Reflection.MethodBase.GetCurrentMethod().Name}: End" );
            }
        }

        /// <summary>
        /// Runs the same loop as the generic overload, but for an Action, and logs success or
        /// failure where each happens instead of through a flag.
        /// </summary>
        public static void ExecuteWithThrottledRetry( Action action, int maxTries = DEFAULT_MAX_RETRY, int startMillisecondsBetweenTries = DEFAULT_MILLISECONDS_BETWEEN_TRIES )
        {
            Logger.Info( $"{System.Reflection.MethodBase.GetCurrentMethod().Name}: Begin, Args: maxTries: {maxTries}, startMillisecondsBetweenTries: {startMillisecondsBetweenTries}" );

            try
            {
                int triesCount = 0;

                var listOfExceptions = new List<Exception>();
                while ( triesCount < maxTries )
                {
                    try
                    {
                        action.Invoke();
                        Logger.Info( $"Call succeeded." );
                        return;
                    }
                    catch ( NonRetryableException ex )
                    {
                        Logger.Info( $"Call failed. A non-retryable exception occurred.", ex.InnerException );
                        throw ex.InnerException;
                    }
                    catch ( Exception ex )
                    {
                        if ( Logger.IsDebugEnabled ) { Logger.Debug( "An exception occurred.", ex ); }

                        ++triesCount;

                        listOfExceptions.Add( ex );
                    }

                    // Uses the same randomized doubling delay as the generic overload.
                    Task.Delay( random.Next( (int) Math.Min( int.MaxValue, startMillisecondsBetweenTries * Math.Pow( 2, triesCount ) ) ) ).Wait();
                }

                var aggregateException = new AggregateException( "All retries failed. See innerExceptions for the collection of exceptions that occurred.", listOfExceptions );
                Logger.Info( "Call failed. Exceptions occurred. Count: {0}", aggregateException );
                throw aggregateException;
            }
            finally
            {
                Logger.Info( $"{System.Reflection.MethodBase.GetCurrentMethod().Name}: End" );
            }
        }

        public static bool TryExecuteWithThrottledRetry( Action action, out Exception exception, int maxTries = DEFAULT_MAX_RETRY, int startMillisecondsBetweenTries = DEFAULT_MILLISECONDS_BETWEEN_TRIES )
        {
            Logger.Info( $"{System.Reflection.MethodBase.GetCurrentMethod().Name}: Begin, Args: maxTries: {maxTries}, startMillisecondsBetweenTries: {startMillisecondsBetweenTries}" );

            try
            {
                // exception receives either the AggregateException of all failures or the inner
                // exception of a NonRetryableException.
                ExecuteWithThrottledRetry( action, maxTries, startMillisecondsBetweenTries );
                exception = null;
                Logger.Info( $"Call succeeded." );
                return true;
            }
            catch ( Exception ex )
            {
                exception = ex;
                Logger.Info( $"Call failed." );
                return false;
            }
            finally
            {
                Logger.Info( $"{System.Reflection.MethodBase.GetCurrentMethod().Name}: End" );
            }
        }
    }
}
