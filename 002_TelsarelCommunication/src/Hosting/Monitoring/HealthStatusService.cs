/*
 * Serves a WCF health-status endpoint by forwarding to HealthMonitor.GetHealthStatus, and turns
 * any exception into a warning and a null status. The service runs as one shared instance, so
 * concurrent requests pass one by one through the lock on _sync. The finally block logs Begin and
 * End for each call, including the failure path.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using Telsarel.Communication.Hosting.Exceptions;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Monitoring;
 
namespace Telsarel.Communication.Hosting.Monitoring
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class HealthStatusService : IHealthStatusService
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Shared by all callers because the instance context is Single; it makes health checks run
        /// one at a time.
        /// </summary>
        private object _sync = new object();
 
        public ServiceStatus GetHealthStatus()
        {
            Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin");
 
            try
            {
                lock (_sync)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug($"Calling HealthMonitor.GetHealthStatus()");
                    }
 
                    List<Guid> PendingCheckTransactions = null;
                    var finalStatus = HealthMonitor.GetHealthStatus(ref PendingCheckTransactions);
 
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug($"Final status. ServiceStatus: {LogFormatter.ToLog(finalStatus, "", 0)}");
                    }
 
                    return finalStatus;
                }
            }
            catch (Exception ex)
            {
                // Callers receive null rather than a fault, so a client must read null as an
                // unknown status.
                Logger.Warn($"The HealthStatusService encountered an exception on GetHealthStatus. Will continue operation and return null as the status.", ex);
                return null;
            }
            finally
            {
                Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
            }
        }
 
        public void WildCardUriTemplate()
        {
            // Any request routed to this operation gets a NotFoundException instead of a result.
            throw new NotFoundException();
        }
    }
}
