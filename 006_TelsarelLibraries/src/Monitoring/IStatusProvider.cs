using System;
using System.Collections.Generic;

namespace Telsarel.Libraries.Monitoring
{
    /// <summary>
    /// StatusGuid is the identity placed in visitedNodes while walking related providers.
    /// </summary>
    public interface IStatusProvider
    {
        Guid StatusGuid { get; }

        /// <summary>
        /// If a relationship is owned by the bayonet, then it's status ID value must appear in the bayenetsStatusResults object that's returned here.
        /// This is based on the convention that all status service master urls contain /bayonet/status/ in their URL route.
        /// </summary>
        /// <param name="bayonetStatusResults"></param>
        /// <returns></returns>
        ServiceStatus GetHealthStatus(ServiceStatus bayonetStatusResults, ref List<Guid> visitedNodes);
    }
}
