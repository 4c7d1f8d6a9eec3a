using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using Newtonsoft.Json;
using Telsarel.Libraries.Collections;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Monitoring;
using System.Runtime.Caching;
using JsonReader = Newtonsoft.Json.JsonReader;
using JsonSerializationException = Newtonsoft.Json.JsonSerializationException;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;
using Telsarel.Communication.Utils;
using System.Threading.Tasks;

namespace Telsarel.Communication.Hosting.Monitoring
{
    /// <summary>
    /// A class that helps facilitate health monitoring.
    /// </summary>
    public static class HealthMonitor
    {
        /// <summary>
        /// Entries live in the process-wide default cache, so keys are prefixed by GenKey to keep
        /// them apart from other users of that cache.
        /// </summary>
        private static MemoryCache _cache = MemoryCache.Default;
        private static readonly new ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private static readonly object _identity = new object();
        /// <summary>
        /// Recursion is allowed because TryRegisterProxy calls TryCleanupReferences while already
        /// holding the write lock, which re-enters the write lock.
        /// </summary>
        private static readonly ReaderWriterLockSlim _sync = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private static readonly object _externalRequestStatusLock = new object();
        /// <summary>
        /// One guid per process for the monitor itself; it is added to the visited list before
        /// asking proxies, so a request that loops back here is recognised.
        /// </summary>
        private static readonly Guid _statusGuid = Guid.NewGuid();



        // this is what is used to store proxies so they can be status checked.
        private static Dictionary<Type, ConditionalWeakTable<object, ServiceStatus>> _appDomainProxiesCachedStatus = new Dictionary<Type, ConditionalWeakTable<object, ServiceStatus>>();
        /// <summary>
        /// Proxies are held weakly so registration never keeps a client alive; dead entries are
        /// pruned by TryCleanupReferences.
        /// </summary>
        private static Dictionary<Type, List<Tuple<Type, WeakReference>>> _appDomainProxyReferences = new Dictionary<Type, List<Tuple<Type, WeakReference>>>();
        /// <summary>
        /// Holds a guid for both the service interface type and each concrete proxy type, and every
        /// one of them is also placed in _appDomainStatusGuids.
        /// </summary>
        private static Dictionary<Type, Guid> _typeStatusGuids = new Dictionary<Type, Guid>();
        /// <summary>
        /// Every guid that identifies this process; a request whose visited list contains any of
        /// them is treated as circular.
        /// </summary>
        private static ConcurrentHashSet<Guid> _appDomainStatusGuids = new ConcurrentHashSet<Guid>();

        /// <summary>
        /// Milliseconds to wait for the read lock while building a status; on timeout a
        /// not-functional status is returned.
        /// </summary>
        private const int HEALTH_MONITOR_STATUS_LOCK_TIMEOUT = 10000;
        /// <summary>
        /// Cleanup only waits 10 ms because it is opportunistic and is retried after each status
        /// pass and each registration.
        /// </summary>
        private const int HEALTH_MONITOR_STATUS_LOCK_TIMEOUT_FOR_CLEANUP = 10;

        /// <summary>
        /// Registers the monitor's own guid before any request can arrive, so loops are caught even
        /// when no proxy was ever registered.
        /// </summary>
        static HealthMonitor()
        {
            _appDomainStatusGuids.Add(_statusGuid);
        }

        /// <summary>
        /// Removes dead weak references for one proxy type. Returns false when the lock is busy or
        /// pruning fails; callers carry on either way.
        /// </summary>
        private static bool TryCleanupReferences(Type t)
        {
            Logger.Info(MethodInfo.GetCurrentMethod().Name + ": Begin");
            // A read lock cannot be upgraded to a write lock, so calling this while holding only
            // the read lock would fail rather than wait; the check turns that into a clear error.
            if (_sync.IsReadLockHeld)
            {
                throw new InvalidOperationException("Caller is attempting to call TryCleanupReferences while hold onto the Read lock. Caller must not hold the _sync lock or must hold a Write level lock.");
            }

            try
            {
                Logger.Info("Waiting on _sync lock.");
                if (_sync.TryEnterWriteLock(HEALTH_MONITOR_STATUS_LOCK_TIMEOUT_FOR_CLEANUP))
                {
                    Logger.Info("Obtained _sync lock.");
                    try
                    {
                        // Throws KeyNotFoundException if the type was never registered; the catch
                        // below turns that into a false return.
                        _appDomainProxyReferences[t].RemoveAll((wr) => !wr.Item2.IsAlive);

                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("Successfully cleaned references.");
                        }
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn("An error occurred while removing dead references. This may represent an error in Bayonet. Logging and will continue.", ex);
                        return false;
                    }
                    finally
                    {
                        try
                        {
                            _sync.ExitWriteLock();
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn("An error occurred exiting the write lock. This may interrupt our ability to generate health status responses and to register proxies with the health monitor.", ex);
                        }
                    }
                }
                else
                {
                    Logger.Info("Unable to cleanup references this pass. Timed out waiting for the health monitor status lock. Will try again at the next opportunity.");
                    return false;
                }
            }
            finally
            {
                Logger.Info(MethodInfo.GetCurrentMethod().Name + ": End");
            }
        }

        /// <summary>
        /// Returns true only the first time a given proxy instance is seen; null throws, and a lock
        /// timeout or an already known instance returns false.
        /// </summary>
        internal static bool TryRegisterProxy<TServiceInterface>(TServiceInterface proxy)
        {
            Logger.Info(MethodInfo.GetCurrentMethod().Name + ": Begin");
            if (proxy == null)
            {
                throw new ArgumentNullException(nameof(proxy));
            }

            Logger.Info("Registering proxy of type: {0}", proxy.GetType().AssemblyQualifiedName);
            Logger.Info("Waiting to obtain sync lock. If this block times out, this signals what could be a deadlock (if we didn't timeout), which is a potentially severe code logic error requiring resolution.");
            try
            {
                // Waits up to twice the request timeout, because a status pass may hold the read
                // lock while proxies answer remote calls.
                if (_sync.TryEnterWriteLock(2 * Settings.RequestTimeout))
                {
                    try
                    {
                        Logger.Info("Obtained the sync lock.");

                        Type tProxy = proxy.GetType();
                        Type tSInter = typeof(TServiceInterface);

                        // generate a status guid for this proxy the first time it is seen.
                        // also store it against the concrete type for the status scheme.
                        // we have to use these schemes to prevent caching during circular requests
                        // and to enable merging of status results properly and easily.
                        if (!_typeStatusGuids.ContainsKey(tSInter))
                        {
                            Guid statusGuid = Guid.NewGuid();
                            _typeStatusGuids[tSInter] = statusGuid;
                            _appDomainStatusGuids.Add(statusGuid);
                        }
                        // generate a status guid for this specific concrete type of proxy
                        if (!_typeStatusGuids.ContainsKey(tProxy))
                        {
                            Guid statusGuid = Guid.NewGuid();
                            _typeStatusGuids[tProxy] = statusGuid;
                            _appDomainStatusGuids.Add(statusGuid);
                        }

                        // if we haven't seen a proxy of this type, generate cache entries and register it
                        if (!_appDomainProxiesCachedStatus.ContainsKey(tProxy))
                        {
                            _appDomainProxiesCachedStatus.Add(tProxy, new ConditionalWeakTable<object, ServiceStatus>());
                            _appDomainProxyReferences.Add(tProxy, new List<Tuple<Type, WeakReference>>());
                        }

                        // if this particular proxy hasn't been seen yet, saves it for health status
                        ServiceStatus status;
                        // ConditionalWeakTable compares by reference, so two equal but distinct
                        // proxies are each registered; the null value is a placeholder.
                        if (!_appDomainProxiesCachedStatus[tProxy].TryGetValue(proxy, out status))
                        {
                            _appDomainProxiesCachedStatus[tProxy].Add(proxy, null);
                            _appDomainProxyReferences[tProxy].Add(Tuple.Create(typeof(TServiceInterface), new WeakReference(proxy)));
                            // this is called here as a tradeoff for making sure we're always adding to the reference list
                            // and also cleaning up references in concurrency-thread-safe scheme.
                            TryCleanupReferences(tProxy);
                            return true;
                        }

                        // didn't add anything
                        return false;
                    }
                    finally
                    {
                        try
                        {
                            _sync.ExitWriteLock();
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn("An error occurred exiting the write lock. This may interrupt our ability to generate health status responses and to register proxies with the health monitor.", ex);
                        }
                    }
                }
                else
                {
                    Logger.Info("Timeout waiting for the _sync lock on TryRegisterProxy. This should never happen. It indicates that we failed to obtain the sync lock under normal operation. There is likely a logic bug in Bayonet or a performance bottleneck somewhere (or even a deadlock), perhaps in a part of GetHealthStatus.");
                    return false;
                }
            }
            finally
            {
                Logger.Info(MethodInfo.GetCurrentMethod().Name + ": End");
            }
        }

        /// <summary>
        /// When creating new hosts, separate from Bayonet, this method can be called to make
        /// IsFunctional calls return complete functionality responses.
        /// Bayonet automatically registers itself upon loading.
        /// </summary>
        /// <param name="statusGuid"></param>
        public static void RegisterStatusGuid(Guid statusGuid)
        {
            Logger.Info(MethodInfo.GetCurrentMethod().Name + $": Begin, Args: statusGuid={statusGuid}");
            try
            {
                _appDomainStatusGuids.Add(statusGuid);
            }
            finally
            {
                Logger.Info(MethodInfo.GetCurrentMethod().Name + ": End");
            }
        }

        /// <summary>
        /// Returns true with a functional placeholder when any guid of this process is already in
        /// visitedNodes, which ends a circular request.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] // this is required since we're really inspecting stack state.
        public static bool HasVisitedAppDomain(List<Guid> visitedNodes, int hashCodeOfInstanceReturningStatus, Type typeReturningStatus, out ServiceStatus healthStatus)
        {
            Logger.Info(MethodInfo.GetCurrentMethod().Name + ": Begin");
            try
            {
                // this means that this particular status response has already been handled and we should respond with basic connection-valid info
                if (HasVisited(visitedNodes))
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("Creating a status object.");
                    }
                    healthStatus = ServiceStatus.CreateFunctionalStatus(_statusGuid, hashCodeOfInstanceReturningStatus, typeReturningStatus);
                    // -1 latencies mark this reply as a loop short-circuit, not a measured
                    // response.
                    healthStatus.OverrideLatencies(-1, -1, -1, -1); // make it apparent that this isn't necessarily a true latency
                    return true;
                }
                healthStatus = null;
                return false;
            }
            catch (Exception ex)
            {
                Logger.Warn("There was an error completing HasVisitedAppDomain.", ex);
                throw;
            }
            finally
            {
                Logger.Info(MethodInfo.GetCurrentMethod().Name + ": End");
            }
        }

        /// <summary>
        /// True when visitedNodes shares any guid with this process; a null list throws while the
        /// arguments are being logged.
        /// </summary>
        private static bool HasVisited(List<Guid> visitedNodes)
        {
            Logger.Info(MethodInfo.GetCurrentMethod().Name + $": Begin, Args: visitedNodes={visitedNodes.ToLog()}");
            try
            {
                // Logging must not decide the result, so any failure while formatting the guid set
                // is swallowed.
                try
                {
                    Logger.Info($"_appDomainStatusGuids={_appDomainStatusGuids.ToList().ToLog()}");
                }
                catch
                {
                }
                bool overlaps = _appDomainStatusGuids.Overlaps(visitedNodes);
                Logger.Info($"Result: {overlaps}");
                return overlaps;
            }
            finally
            {
                Logger.Info(MethodInfo.GetCurrentMethod().Name + ": End");
            }
        }

        internal static Guid StatusGuid => _statusGuid;

        /// <summary>
        /// Returns false both when nothing is cached and when the key holds an object that is not a
        /// ServiceStatus.
        /// </summary>
        public static bool TryGetFromCache(Guid statusGuid, out ServiceStatus status)
        {
            Logger.Info(MethodInfo.GetCurrentMethod().Name + ": Begin");
            try
            {
                var cachedObj = _cache.Get(GenKey(statusGuid));
                if (cachedObj == null)
                {
                    status = null;
                    return false;
                }
                else
                {
                    if (cachedObj is ServiceStatus)
                    {
                        status = (ServiceStatus)cachedObj;
                        return true;

                    }
                    else
                    {
                        Logger.Warn("An object was received from the cache that has a matching cache key, but is not a ServiceStatus. This is a cache collision that could have negative consequences. Will return null.");
                        status = null;
                        return false;
                    }
                }
            }
            finally
            {
                Logger.Info(MethodInfo.GetCurrentMethod().Name + ": End");
            }
        }

        /// <summary>
        /// A null status returns false; an empty guid throws, since the guid is the cache key.
        /// </summary>
        public static bool TryAddToCache(ServiceStatus status)
        {
            Logger.Info(MethodInfo.GetCurrentMethod().Name + ": Begin");

            try
            {
                if (status == null)
                {
                    return false;
                }
                if (status.StatusGuid == null || status.StatusGuid == Guid.Empty)
                {
                    throw new ArgumentException(paramName: nameof(status), message: "StatusGuid on status cannot be null or empty.");
                }

                try
                {
                    var key = GenKey(status.StatusGuid.Value);

                    try
                    {
                        Logger.Info($"Status Info: {status.ToLog()}");
                    }
                    catch (Exception ex)
                    {
                        Logger.Info("An error occurred logging the latest status info. Will log exception and continue.", ex);
                    }
                    // MemoryCache.Add does not replace an existing live entry, so a status stays
                    // cached until it expires after ServiceStatusCacheTimeout seconds, counted
                    // from now.
                    _cache.Add(key, status, new DateTimeOffset(DateTime.UtcNow.AddSeconds(Settings.ServiceStatusCacheTimeout)));

                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Warn("There was a problem adding the status entry to the status cache.", ex);
                    return false;
                }
            }
            finally
            {
                Logger.Info(MethodInfo.GetCurrentMethod().Name + ": End");
            }
        }

        private static string GenKey(Guid statusGuid)
        {
            // Gives keys of the form "HealthMonitor_" followed by the guid, one entry for each
            // status guid.
            return String.Format("{0}_{1}", typeof(HealthMonitor).Name, statusGuid);
        }

        /// <summary>
        /// Hides object.GetHashCode on purpose; it gives one stable value for the static monitor,
        /// taken from a private object.
        /// </summary>
        internal static int GetHashCode()
        {
            return _identity.GetHashCode();
        }

        /// <summary>
        /// This is for external requests.
        /// Internal requests must call the InternalOnly version
        /// <para></para>
        /// Retrieves current health status responses for this app domain.
        /// Utilizes timeout values defined in Telsarel.Communication.Hosting.Monitoring.Settings and Telsarel.Communication.Connections.PacketStack.Settings
        /// <para></para>
        /// Below the status is listed if this API or one of the underlying functions fail.
        /// <para></para>
        /// 1. IsFunctional: true
        /// <para></para>
        /// This usually indicates that the underlying request to generate the healthcheck was corrupted halfway through,
        /// e.g. by a poorly implemented communication layer disconnecting part-way through a send/receive.
        /// If you recieve these typically this indicates there is an important bug somewhere.
        /// <para></para>
        /// 2. IsFunctional: false
        /// <para></para>
        /// This will be returned if there was a logical exception that occurred while trying to generate a healtcheck in this app domain.
        /// (Versus in endpoint components.) If this happens, it is indicative of a bug in some piece of logic.
        /// </summary>
        public static ServiceStatus GetHealthStatus(ref List<Guid> visitedNodes)
        {
            Logger.Info(MethodInfo.GetCurrentMethod().Name + ": Begin");
            Logger.Info("Waiting to obtain _externalRequestStatusLock lock");
            try
            {
                // Lets only one external request build a status at a time, so concurrent callers
                // get the cached result instead of each asking every proxy.
                lock (_externalRequestStatusLock)
                {
                    Logger.Info("Obtained _externalRequestStatusLock lock");
                    return GetHealthStatusInternalOnly(ref visitedNodes);
                }
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// This is for internal requests only.
        /// <para></para>
        /// Retrieves current health status responses for this app domain.
        /// Utilizes timeout values defined in Telsarel.Communication.Hosting.Monitoring.Settings and Telsarel.Communication.Connections.PacketStack.Settings
        /// <para></para>
        /// Below the status is listed if this API or one of the underlying functions fail.
        /// <para></para>
        /// 1. IsFunctional: true
        /// <para></para>
        /// This usually indicates that the underlying request to generate the healthcheck was corrupted halfway through,
        /// e.g. by a poorly implemented communication layer disconnecting part-way through a send/receive.
        /// If you recieve these typically this indicates there is an important bug somewhere.
        /// <para></para>
        /// 2. IsFunctional: false
        /// <para></para>
        /// This will be returned if there was a logical exception that occurred while trying to generate a healtcheck in this app domain.
        /// (Versus in endpoint components.) If this happens, it is indicative of a bug in some piece of logic.
        /// </summary>
        internal static ServiceStatus GetHealthStatusInternalOnly(ref List<Guid> visitedNodes)
        {
            Logger.Info(MethodInfo.GetCurrentMethod().Name + ": Begin");
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Before we do anything, see if this status request is circular and respond accordingly.");
            }
            // A null list marks the start of a request; it is replaced and handed back through ref
            // so the caller sees the guids that were added.
            if (visitedNodes == null)
            {
                Logger.Info("Visited nodes is null. This must be the start of the request. If not, there is a logical error somewhere in the chain.");
                visitedNodes = new List<Guid>();
            }
            else
            {
                ServiceStatus circularStatus;
                if (HasVisitedAppDomain(visitedNodes, GetHashCode(), typeof(HealthMonitor), out circularStatus))
                {
                    Logger.Info("This node has been visited previously. Will send a simple connection-is-valid status response.");
                    return circularStatus; // client knows this will be incomplete if it requests further information after this.
                }
                else
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("This node has not been visited previously. Will generate status.");
                    }
                }
            }

            try
            {
                ServiceStatus status;
                // The cache check comes after the loop check, so a circular request gets the
                // placeholder even when a cached status exists.
                if (!TryGetFromCache(StatusGuid, out status))
                {
                    Logger.Info("No cached status was found. Will generate status.");
                    // add this node to visited list
                    visitedNodes.Add(_statusGuid);
                    var healthStatus = GetHealthStatusImpl(visitedNodes);
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("Adding status to cache.");
                    }
                    TryAddToCache(healthStatus);
                    return healthStatus;
                }
                else
                {
                    Logger.Info("Found and returning a cached status.");
                    return status;
                }
            }
            catch (Exception ex)
            {
                // Failures here give null, not a not-functional status; callers must handle null.
                Logger.Info("A failure occurred attempting to obtain ServiceStatus. Will return null and continue.", ex);
                return null;
            }
        }

        // incoming nodes is both a dependency and an output parameter.
        private static ServiceStatus GetHealthStatusImpl(List<Guid> visitedNodes)
        {
            Logger.Info(MethodInfo.GetCurrentMethod().Name + ": Begin");
            Logger.Info("Waiting to obtain _sync lock.");
            try
            {
                // The read lock lets several status passes run at once while registration, which
                // needs the write lock, waits.
                if (_sync.TryEnterReadLock(HEALTH_MONITOR_STATUS_LOCK_TIMEOUT))
                {
                    Logger.Info("Obtained the _sync lock.");
                    try
                    {
                        ServiceStatus mergedStatus = null;
                        var statusResultsByType = new ConcurrentList<ServiceStatus>();
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("Looking for proxies in this app domain");
                        }

                        // No proxies means nothing to depend on, so the process reports functional
                        // with zero latencies and zero redundancy.
                        if (_appDomainProxiesCachedStatus.Keys.Count == 0)
                        {
                            Logger.Info("No service proxies found in this app domain.");
                            mergedStatus = new ServiceStatus();
                            mergedStatus.IsFunctional = true;
                            mergedStatus.StatusGuid = _statusGuid;
                            mergedStatus.ComponentHashCode = GetHashCode();
                            mergedStatus.ComponentTypeName = typeof(HealthMonitor).Name;
                            mergedStatus.OverrideLatencies(0d, 0d, 0d, 0d);
                            mergedStatus.MinimumRedundancy = 0; // we don't have any components
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug($"From cache. ServiceStatus: {mergedStatus.ToLog()}");
                            }
                            return mergedStatus;
                        }
                        else
                        {
                            Logger.Info("Getting status for each found proxy.");
                            var totalTime = Stopwatch.StartNew();
                            // Types are checked in parallel and proxies within each type in
                            // parallel, so the total time follows the slowest proxy rather than
                            // the sum of all of them.
                            System.Threading.Tasks.Parallel.ForEach(_appDomainProxiesCachedStatus.Keys, t =>
                            {
                                var type = t.Name;
                                Logger.Info($"Checking status for proxies of type: {type}");
                                ServiceStatus typeMergedStatus = null;
                                var statusResults = new ConcurrentList<ServiceStatus>();
                                // Only read here; the status table keeps instances alive only
                                // weakly, while the calls below use the reference list.
                                var cachedProxies = _appDomainProxiesCachedStatus[t];

                                var sw = Stopwatch.StartNew();
                                System.Threading.Tasks.Parallel.ForEach(_appDomainProxyReferences[t], sr =>
                                {
                                    var proxy = sr.Item2.Target;
                                    // Target is read once before the check, so a proxy collected
                                    // in between is skipped rather than dereferenced.
                                    if (sr.Item2.IsAlive && proxy != null)
                                    {
                                        var proxyHash = proxy.GetHashCode();
                                        try
                                        {
                                            Logger.Info($"Found a living proxy to get status for. Proxy Hash: {proxyHash}");
                                            var localtime = Stopwatch.StartNew();
                                            // this is the ServiceProxyFactory
                                            var specifiedProxyStatus = Communication.Hosting.ServiceProxyFactory.GetProxyHealthStatus(sr.Item1, visitedNodes, proxy);
                                            var responseLatency = localtime.ElapsedMilliseconds;
                                            Logger.Info($"Received status response. Proxy Hash: {proxyHash}, Latency: {responseLatency}");

                                            if (Logger.IsDebugEnabled)
                                            {
                                                Logger.Debug($"Proxy status. ServiceStatus: {specifiedProxyStatus.ToLog()}");
                                            }
                                            specifiedProxyStatus.OverrideLatencies(responseLatency);

                                            statusResults.Add(specifiedProxyStatus);
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.Info($"An error occurred while trying to retrieve the status for a service proxy. Will ignore this proxy and continue. Proxy Hash: {proxyHash}", ex);
                                        }
                                    }
                                });
                                var mergeTimeElapsed = sw.ElapsedMilliseconds;

                                if (statusResults.Count > 0)
                                {
                                    // if connections are open we'll always get a response unless something is actually off, so 
                                    // if we don't it indicates there may be an improper close scenario happening somewhere, potentially
                                    // if the connection we had open was killed. In practice, this should only happen if a partner node we
                                    // are connected to is killed.
                                    Logger.Info($"Merging status siblings for proxies for type. Type: {type}");
                                    // Proxies of one type are alternatives to each other, so the
                                    // merge uses the fastest response and degrades only on low
                                    // redundancy.
                                    typeMergedStatus = ServiceStatus.MergeSiblings(MergeStrategy.DegradedWhenMinRedundency_MinimumResponseTime, statusResults.ToArray());
                                    typeMergedStatus.ComponentTypeName = t.Name;
                                    typeMergedStatus.ComponentHashCode = t.GetHashCode();
                                    typeMergedStatus.StatusGuid = _typeStatusGuids[t];
                                    if (Logger.IsDebugEnabled)
                                    {
                                        Logger.Debug($"After merge. ServiceStatus: {typeMergedStatus.ToLog()}");
                                    }
                                }
                                else
                                {
                                    Logger.Info("No good proxies were found for a type for which we expect to have connections. This seems to indicate a non-functional state.");
                                    typeMergedStatus = ServiceStatus.CreateNotFunctionalStatus(_typeStatusGuids[t], t.GetHashCode(), t);
                                }

                                // Replaces the per-type latency with the wall time for checking
                                // all proxies of that type.
                                typeMergedStatus.OverrideLatencies(mergeTimeElapsed);
                                statusResultsByType.Add(typeMergedStatus);

                                if (Logger.IsDebugEnabled)
                                {
                                    Logger.Debug($"Cleaning up any proxy references for this type that are no longer existent. Type: {type}");
                                }
                            });
                            var finalResultsMergeTime = totalTime.ElapsedMilliseconds;

                            // merge all proxy stats
                            if (statusResultsByType.Count > 0)
                            {
                                Logger.Info("Status was reported for one or more proxy types, will merge these into a single status.");
                                // Different types are all needed, so any degraded type degrades
                                // the whole and the slowest response sets the latency.
                                mergedStatus = ServiceStatus.MergeSiblings(MergeStrategy.DegradedWhenAnyDegraded_MaximumResponseTime,
                                    statusResultsByType.ToArray());
                                mergedStatus.StatusGuid = _statusGuid;
                                mergedStatus.ComponentHashCode = GetHashCode();
                                mergedStatus.ComponentTypeName = typeof(HealthMonitor).Name;
                                if (Logger.IsDebugEnabled)
                                {
                                    Logger.Debug($"After merge. ServiceStatus: {mergedStatus.ToLog()}");
                                }
                            }
                            else
                            {
                                Logger.Info("No live proxies were found for any type but proxies were expected. Sending a not functional response.");
                                mergedStatus = ServiceStatus.CreateNotFunctionalStatus(_statusGuid, GetHashCode(), typeof(HealthMonitor));
                            }
                            mergedStatus.OverrideLatencies(finalResultsMergeTime);
                            return mergedStatus;
                        }
                    }
                    finally
                    {
                        try
                        {
                            _sync.ExitReadLock();
                        }
                        catch (Exception ex)
                        {
                            Logger.Info("An error occurred exiting the read lock. Will log exception and continue.", ex);
                        }

                        // Cleanup runs after the read lock is released, because the write lock
                        // cannot be taken while this thread still holds the read lock.
                        foreach (var t in _appDomainProxiesCachedStatus.Keys)
                        {
                            TryCleanupReferences(t);
                        }
                    }
                }
                else
                {
                    Logger.Info("Timed out waiting on the _sync lock.");
                    return ServiceStatus.CreateNotFunctionalStatus(_statusGuid, GetHashCode(), typeof(HealthMonitor));
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("An error occurred while generating service status. Returning null", ex);
                return null;
            }
            finally
            {
                Logger.Info(MethodInfo.GetCurrentMethod().Name + ": End");
            }
        }
    }
}
