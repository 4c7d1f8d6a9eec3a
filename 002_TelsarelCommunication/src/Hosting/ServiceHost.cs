/*
 * Hosts one instance of TServiceType behind a set of responder endpoints, each connected out to a
 * requestor address, and dispatches received messages to the instance's public methods by
 * reflection. Open launches one responder per address on the thread pool, creates the instance,
 * optionally publishes WCF metadata, and starts a background monitor thread that replaces
 * responders left idle past a timeout. Received messages arrive through ce_MessageReceived, which
 * routes health requests to GetHealthStatus and service calls to ExecuteServiceOperation; both
 * reply through the responder that delivered the request. The responder list, the activity
 * timestamp table, the balancer items and the pending-response counter are shared across these
 * threads. Close uses the counter and a cancellation token to drain work before shutting the
 * responders down.
 */
using Telsarel.Communication.Endpoints;
using Telsarel.Communication.Endpoints.Balancers;
using Telsarel.Communication.Events;
using Telsarel.Communication.Hosting.Monitoring;
using Telsarel.Communication.Hosting.OperationContext;
using Telsarel.Communication.Hosting.Security;
using Telsarel.Communication.Messaging;
using Telsarel.Communication.Messaging.Serializers;
using Telsarel.Communication.Utils;
using Telsarel.Libraries.Collections;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Monitoring;
using Telsarel.Libraries.Validation;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using System.Threading.Tasks;
using System.Configuration;
using Telsarel.Communication.Hosting.Exceptions;

namespace Telsarel.Communication.Hosting
{
    /// <summary>
    /// Hosts a service for servicing requests from requestors over a peer-to-peer connection using the Bayonet protocol.
    /// </summary>
    /// <typeparam name="TServiceType">
    /// The type of the service to host.
    /// </typeparam>
    public class ServiceHost<TServiceType> : IDisposable
    {
        #region Members

        #region Private Constants

        /// <summary>
        /// Static fields of a generic class exist once per constructed type, so each TServiceType
        /// reads the idle timeout from Settings once. The monitor treats the value as minutes: 5
        /// gives a sleep of 300000 ms and a cutoff of now minus five minutes.
        /// </summary>
        private static int SERVICE_HOST_IDLE_TIMEOUT_MINUTES = Settings.ServiceHostIdleTimeout;

        // Logging
        private static readonly ILog Logger = LogManager.GetLogger (
                                                                     System.Reflection.MethodBase.GetCurrentMethod ().DeclaringType
                                                                   );

        #endregion Private Constants

        #region Private Methods

        /// <summary>
        /// Thread based activity monitor for responders.
        /// </summary>
        private Thread _responderActivityMonitor;

        /// <summary>
        /// Count of received service calls whose response has not yet been sent. ce_MessageReceived
        /// raises it and a finally block lowers it for each call, and Close polls it until it
        /// reaches zero before letting responders finish shutting down.
        /// </summary>
        private int _pendingResponses;
        /// <summary>
        /// Identity stamped on statuses that describe this host as a whole, whether merged or
        /// not-functional; it stays fixed for the lifetime of the host.
        /// </summary>
        private System.Guid _statusGuid = System.Guid.NewGuid ();
        /// <summary>
        /// Adjusted by the ProxyConnected and ProxyDisconnected handlers that LaunchResponder
        /// attaches to each responder.
        /// </summary>
        private int _requestorCount;
        /// <summary>
        /// Number of service instances in the balancer. InitializeServiceInstances only creates an
        /// instance while this is zero, so a second Open does not add a second instance.
        /// </summary>
        private int _serviceInstanceCount;

        #endregion Private Methods

        #region Private Members

        /// <summary>
        /// Table containing the last time a particular responder was active with requestor activity.
        /// </summary>
        private ConcurrentDictionary<ResponderEndpoint , DateTime> _responderActivity
            = new ConcurrentDictionary<ResponderEndpoint , DateTime> ();

        /// <summary>
        /// Cancellation token for our tasks.
        /// </summary>
        private CancellationTokenSource _serviceHostCancelToken = new CancellationTokenSource ();

        /// <summary>
        /// A lock to protect changes to _balancerItems.
        /// </summary>
        private ReaderWriterLockSlim _balancerItemsLock = new ReaderWriterLockSlim ();

        /// <summary>
        /// Set by Close after responder shutdown has begun; from then on ce_MessageReceived drops
        /// any message that arrives.
        /// </summary>
        private bool _shuttingDown = false;

        /// <summary>
        /// Null unless CreateMetadataEndpoint built a WCF host. Close closes it when it is in the
        /// opened or faulted state.
        /// </summary>
        private global::System.ServiceModel.ServiceHost wcfMetadataHost;

        /// <summary>
        /// Read by CreateMetadataEndpoint during Open, so a change made after construction but
        /// before Open still takes effect.
        /// </summary>
        public bool EXPOSE_METADATA = Settings.ExposeMetadata;

        /// <summary>
        /// Prefix of the metadata address. The friendly name, a slash and the service type name are
        /// appended to it verbatim, so the prefix needs its own trailing separator.
        /// </summary>
        public string METADATA_ENDPOINT_BASE_ADDRESS = Settings.MetadataBaseAddress;

        /// <summary>
        /// Passed to Task.Wait(int, CancellationToken) when connecting a responder, so it is a
        /// count of milliseconds.
        /// </summary>
        public int HOST_RECONNECT_TIMEOUT = Settings.HostReconnectTimeout;

        #endregion Private Members

        #region Public Properties

        /// <summary>
        /// The type of the service being hosted.
        /// </summary>
        public Type ServiceType { get; private set; }

        /// <summary>
        /// Contract type whose Name is added to MessageTypesHandled and which the metadata host
        /// exposes through a basic HTTP endpoint.
        /// </summary>
        public Type ServiceContract { get; private set; }

        /// <summary>
        /// The instancing method this ServiceHost will use for its services.
        /// </summary>
        public InstanceMode InstanceMode { get; private set; }

        /// <summary>
        /// List of requestor addresses this service will host for.
        /// </summary>
        public List<Uri> RequestorAddresses { get; private set; }

        /// <summary>
        /// Message type names handed to each new ResponderEndpoint. After construction the list
        /// always contains the contract's Name.
        /// </summary>
        public List<string> MessageTypesHandled { get; private set; }

        /// <summary>
        /// Used in the metadata address, passed to every responder and written into shutdown log
        /// lines.
        /// </summary>
        public string ServiceFriendlyName { get; private set; }

        /// <summary>
        /// Passed unchanged to every ResponderEndpoint this host constructs.
        /// </summary>
        public int MinThreads { get; private set; }
        #endregion

        #region Private Fields

        /// <summary>
        /// Balancer algorithm for requests coming into our hosted service(s).
        /// </summary>
        private RoundRobinBalancerAlgorithm<TServiceType> _balancer
            = new RoundRobinBalancerAlgorithm<TServiceType> ();

        /// <summary>
        /// List of <see cref="ResponderEndpoint" /> instances connected with requestors and which this ServiceHost will
        /// host the <see cref="TServiceType" /> for.
        /// </summary>
        private SynchronizedCollection<ResponderEndpoint> _responders
            = new SynchronizedCollection<ResponderEndpoint> ();

        /// <summary>
        /// Lock object that makes Dispose run its release steps only once, even when it is called
        /// from several threads.
        /// </summary>
        private readonly object _disposing = new object();

        #endregion Private Fields

        #endregion Members

        #region Constructors

        /// <summary>
        /// Creates a new ServiceHost instance with defaults for InstanceMode.Single and MinThreads=256.
        /// </summary>
        public ServiceHost( Type serviceContract , List<Uri> requestorAddresses , List<string> msgTypesHandled , string friendlyName , string serviceVersion , InstanceMode instanceMode = InstanceMode.Single , int minThreads = 256 )
        {
            // Set private fields with user input.
            this.InstanceMode = instanceMode;
            // Captured once so that the reflection lookups in ExecuteServiceOperation and the
            // metadata host both work from the concrete service type.
            this.ServiceType = typeof (TServiceType);
            this.ServiceContract = serviceContract;
            this.RequestorAddresses = requestorAddresses;
            // A null list is replaced with an empty one so the contract name can always be added
            // below. When a list is given, that same list object is modified.
            this.MessageTypesHandled = msgTypesHandled == null ? new List<string> () : msgTypesHandled;
            this.ServiceFriendlyName = friendlyName;
            this.MinThreads = minThreads;
            _serviceVersion = serviceVersion;

            // Validate message types. With the wrong message types we won't know how to service these calls.
            if ( !this.MessageTypesHandled.Contains ( serviceContract.Name ) )
            {
                // For example, a contract interface named IOrders adds "IOrders" when the caller
                // did not already list it.
                this.MessageTypesHandled.Add ( serviceContract.Name );
            }

            // The check runs after all properties are assigned. Because the constructor throws,
            // the caller never receives an object in an unsupported mode.
            if ( this.InstanceMode != InstanceMode.Single )
            {
                throw new NotImplementedException ( "This ServiceHost currently supports InstanceMode.Single only." );
            }
        }

        /// <summary>
        /// Builds a WCF host for ServiceType only to publish metadata. With base B, friendly name
        /// Orders and service type OrderService, the address is B followed by Orders/OrderService.
        /// Any failure is logged and the partly built host is closed. The exception is not
        /// rethrown, so Open carries on without metadata.
        /// </summary>
        private void CreateMetadataEndpoint ()
        {
            if ( EXPOSE_METADATA )
            {
                Logger.Info ( "Generating a metadata address to host the metadata endpoint at." );
                var metadataAddressString = METADATA_ENDPOINT_BASE_ADDRESS + ServiceFriendlyName + "/" + ServiceType.Name;

                try
                {
                    Logger.Info ( string.Format ( "Exposing WCF metadata endpoint on address: {0}" , metadataAddressString ) );
                    var uri = new Uri ( metadataAddressString );
                    this.wcfMetadataHost = new global::System.ServiceModel.ServiceHost ( ServiceType , new Uri [] { uri } );
                    // Reuses a metadata behavior that is already on the description and adds one
                    // only when none exists. The behaviors collection is keyed by type, so adding
                    // a second behavior of the same type would throw.
                    var metadataBehavior = this.wcfMetadataHost.Description.Behaviors.Find<ServiceMetadataBehavior> ();

                    if ( metadataBehavior == null )
                    {
                        if ( Logger.IsDebugEnabled )
                        {
                            Logger.Debug ( "Creating metadata behavior for metadata endpoint." );
                        }

                        metadataBehavior = new ServiceMetadataBehavior ();
                        this.wcfMetadataHost.Description.Behaviors.Add ( metadataBehavior );
                    }

                    // Lets the metadata be fetched with an HTTP GET on the base address, in
                    // addition to the metadata exchange endpoint.
                    metadataBehavior.HttpGetEnabled = true;

                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( "Adding metadata endpoint." );
                    }

                    // An empty relative address places the metadata exchange endpoint at the
                    // host's base address.
                    this.wcfMetadataHost.AddServiceEndpoint ( "IMetadataExchange" , MetadataExchangeBindings.CreateMexHttpBinding () , "" );

                    // Gives the WCF host an application endpoint for ServiceContract, at the
                    // relative address dontuse, so the published metadata describes that contract.
                    this.wcfMetadataHost.AddServiceEndpoint ( this.ServiceContract , new BasicHttpBinding () , "dontuse" );

                    Logger.Info ( "Opening metadata endpoint." );
                    wcfMetadataHost.Open();
                }
                catch ( Exception ex )
                {
                    Logger.Info ( "Bayonet was unable to create a WCF metadata endpoint." , ex );

                    try
                    {
                        if ( wcfMetadataHost != null )
                        {
                            // Close is attempted only from the opened or faulted states; other
                            // states, such as Created, are left alone.
                            if ( wcfMetadataHost.State == CommunicationState.Opened ||
                                 wcfMetadataHost.State == CommunicationState.Faulted )
                            {
                                wcfMetadataHost.Close ();
                            }
                        }
                    }
                    catch ( Exception ex2 )
                    {
                        Logger.Info ( string.Format ( "Service {0}: There was en error when attempting to close the WCF metadata host after the failure to expose the endpoint." , ServiceFriendlyName ) , ex2 );
                    }
                }
            }
            else
            {
                // Reached when EXPOSE_METADATA is false. No WCF host is created and
                // wcfMetadataHost stays null.
                Logger.Info ( "A pre-existing metadata endpoint was found. No endpoint will be created." );
            }
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Must be called before Close, which joins the monitor thread created here. Responder
        /// launches run on the thread pool, and Open does not wait for any of them to connect.
        /// Instance creation runs on the calling thread, so an exception from the service
        /// constructor leaves Open.
        /// </summary>
        public void Open ()
        {
            Logger.Info ( string.Format ( "Opening ServiceHost. Hosting Service of type: {0}" , ServiceType.AssemblyQualifiedName ) );

            // Marks hosting as in use through a shared static flag before anything else starts.
            global::Telsarel.Communication.Hosting.HostingGlobals.HostingInUse = true;

            this.CreateMetadataEndpoint ();

            // Launch responders for each RequestorAddress.
            Logger.Info ( "Opening::Starting responders." );
            // In current C# each foreach iteration gets its own uri variable, so every task
            // launches a responder for a different address. Exceptions that LaunchResponder
            // rethrows from these tasks are not observed here. The monitor's later passes launch a
            // responder for any address that has no entry in the activity table.
            foreach ( Uri uri in this.RequestorAddresses )
            {
                Task.Run ( () =>
                           {
                               LaunchResponder ( uri );
                           } );
            }

            // Hack: Start service instance(s) which will be serving request.
            // Hack: It takes a long while for the first request to circulate and be processed.
            // Hack: We can start the instance(s) ourselves when Open is called.
            // Hack. This is done so that the first call to a responder doesn't take time to
            // Hack: circulate. It will be set when we call Open.
            Logger.Info ( "Opening::Pre-initializing service instances so they are ready to transmit data when the first call comes in." );
            // Creating the instance now means the first request finds an item in the balancer,
            // instead of getting the no-instance fault from ce_MessageReceived.
            InitializeServiceInstances ();

            // Start responder activity monitor.
            var localThreadObjId = this.GetHashCode ();
            // A dedicated thread is used because the monitor loops for the lifetime of the host
            // with long blocking sleeps. As a background thread, it does not keep the process
            // alive.
            _responderActivityMonitor = new Thread ( MonitorResponderActivity );
            // The host's hash code in the thread name ties the thread to this host instance in
            // diagnostics.
            _responderActivityMonitor.Name = String.Format ( "MonitorResponderActivity.ServiceHost.{0}" , localThreadObjId );
            _responderActivityMonitor.IsBackground = true;
            _responderActivityMonitor.Start ();
            Logger.Info ( "Opening::Responders started." );
        }

        /// <summary>
        /// Disconnects and replaces responders that have not received activity within the idle timeout,
        /// and launches responders for requestors that have none.
        /// </summary>
        private void MonitorResponderActivity ()
        {
            // The first pass waits a full idle period, so freshly launched responders are not
            // judged before they could see traffic. With a debugger attached, the wait is
            // int.MaxValue milliseconds, about 24.8 days. Cancelling the host token ends the wait
            // with OperationCanceledException; the loop condition is then already false and the
            // method exits.
            try
            {
                Task
                .Delay ( Debugger.IsAttached ? int.MaxValue : SERVICE_HOST_IDLE_TIMEOUT_MINUTES * 60000 )
                .Wait ( this._serviceHostCancelToken.Token );
            }
            catch ( OperationCanceledException )
            {
                Logger.Info ( "The responder activity monitor was shutdown while sleeping. The activity monitor will shutdown." );
            }

            // Each pass works per requestor address. With no activity entries for an address, it
            // launches a responder. Otherwise it checks each entry against the idle cutoff and
            // replaces connected responders that have been silent too long. The pass then sleeps
            // for one idle period, and cancellation ends both the sleep and the loop.
            while ( !this._serviceHostCancelToken.IsCancellationRequested )
            {
                Logger.Info ( string.Format ( "Starting iteration of responder activity monitor. Inactivity cutoff is: {0}" , DateTime.UtcNow.Subtract ( new TimeSpan ( 0 , SERVICE_HOST_IDLE_TIMEOUT_MINUTES , 0 ) ) ) );

                // This loop and the next only write debug log lines; they change no state.
                foreach ( var r in this._responders )
                {
                    var responderObjectId = r.GetHashCode ();
                    var address = r.RemoteAddress;
                    var port = r.RemotePort;

                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( string.Format ( "Responder List Entry - ObjectId: {0}, Address: {1}, Port: {2}." , responderObjectId , address , port ) );
                    }
                }

                // Debug log
                foreach ( var r in this._responderActivity.Keys )
                {
                    var responderObjectId = r.GetHashCode ();
                    var address = r.RemoteAddress;
                    var port = r.RemotePort;

                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( string.Format ( "Responder Activity Entry - ObjectId: {0}, Address: {1}, Port: {2}." , responderObjectId , address , port ) );
                    }
                }

                // Holds a reference to the same shared collection, not a copy, so the Contains
                // checks below see responders that other threads add or remove during the pass.
                var responders = this._responders;

                // Iterate over all the responders we have for each requestor.
                foreach ( var uri in this.RequestorAddresses )
                {
                    // Find all responders which are about to be disconnected.
                    var respondersForAddress = this._responderActivity
                        .Select ( p => p.Key )
                        .Where ( r => r.RemoteAddress == uri.Host && r.RemotePort == Convert.ToString ( uri.Port) )
                        .ToList ();

                    // The query above takes its candidates from the activity table, not the
                    // responder list. It matches RemoteAddress against the URI host and RemotePort
                    // against the port written as decimal text; for example host h with port 9000
                    // matches RemoteAddress h and RemotePort "9000".
                    var address = uri.Host;
                    var port = Convert.ToString ( uri.Port );

                    // If there are no responders for this requestor address, then simply attempt to launch a new responder.
                    if ( respondersForAddress.Count == 0 )
                    {
                        // The activity table has no entry for this address. This happens, for
                        // instance, after a failed launch or ShutdownResponder has removed the
                        // entry.
                        Logger.Warn ( string.Format ( "No responders were found for the requestor at: Address: {0}, Port: {1}. Will launch a new responder for this requestor." , address , port ) );

                        // Clears any activity entry still held for a listed responder at this
                        // address before a new one is launched.
                        foreach ( var r in this._responders
                            .Where ( r => r.RemoteAddress == uri.Host && r.RemotePort == Convert.ToString ( uri.Port )).ToList() )
                        {
                            DateTime value;
                            this._responderActivity.TryRemove ( r , out value );
                        }

                        // Launch a responder for this requestor.
                        Task.Run ( () => 
                        {
                            // The launch runs on the thread pool, so a slow connect does not delay
                            // the checks for other addresses. Cancellation during shutdown is
                            // logged at info level and every other exception as a warning, so no
                            // exception escapes the task.
                            try
                            {
                                this.LaunchResponder ( uri );
                            }
                            catch ( OperationCanceledException )
                            {
                                Logger.Info ( string.Format ( "The responder connect has been canceled. This may be because the service host is being shutdown. The operation has been stopped. Address: {0}, Port {1}" , address , port ) );
                            }
                            catch ( Exception ex )
                            {
                                Logger.Warn (
                                    string.Format (
                                        "An error occurred while trying to connect the responder for Address: {0}, Port: {1}" ,
                                        address ,
                                        port ) ,
                                    ex );
                            }
                        } );
                    }
                    // A responder was found. Determine whether this responder has been timed out.
                    else 
                    {
                        // Iterate over all the responders associated with this requestor's addesr.
                        foreach ( var r in respondersForAddress )
                        {
                            // Don't operate on it if it was removed from the table.
                            if ( !responders.Contains ( r ) )
                            {
                                // An activity entry whose responder is not in the list is dropped
                                // and is not judged for idleness. This also covers a responder
                                // whose launch is still connecting, because it joins the list only
                                // after its connect wait returns.
                                Logger.Warn ( string.Format ( "A responder (Address: {0} Port: {1}) is in the activity table, but not in the responder list. Removing this responder." , address , port ) );
                                DateTime lastResponderActivity;
                                this._responderActivity.TryRemove ( r , out lastResponderActivity );
                                continue;
                            }

                            if ( Logger.IsDebugEnabled )
                            {
                                Logger.Debug ( string.Format ( "Attempting to get responder Address: {0}, Port: {1}." , address , port ) );
                            }

                            // Go and get the responder's activity datetime.
                            DateTime lastActivity;
                            // Another thread may remove the entry between the query and here.
                            // TryGetValue then fails and the responder is skipped for this pass.
                            if ( this._responderActivity.TryGetValue ( r , out lastActivity ) )
                            {
                                // Debug print.
                                if ( Logger.IsDebugEnabled )
                                {
                                    Logger.Debug ( string.Format ( "Address: {0}, Port: {1} Last activity occured at: {2}" , address , port , lastActivity ) );
                                }

                                if ( Logger.IsDebugEnabled )
                                {
                                    Logger.Debug ( string.Format ( "Endpoint status is: {0}" , r.EndpointStatus ) );
                                }

                                if ( Logger.IsDebugEnabled )
                                {
                                    Logger.Debug ( string.Format ( "Inactivity cutoff is: {0}" , DateTime.UtcNow.Subtract ( new TimeSpan ( 0 , SERVICE_HOST_IDLE_TIMEOUT_MINUTES , 0 ) ) ) );
                                }

                                // Only responders whose status includes the Connected flag can be
                                // shut down for idleness; a responder without that flag is left as
                                // it is.
                                if ( !r.EndpointStatus.HasFlag ( ConnectionStatus.Connected ) )
                                {
                                    if ( Logger.IsDebugEnabled )
                                    {
                                        Logger.Debug ( string.Format ( "This responder is not connected, thus there is no need to disconnect it for inactivity." ) );
                                    }
                                }
                                else if ( lastActivity <= DateTime.UtcNow.Subtract ( new TimeSpan ( 0 , Debugger.IsAttached ? int.MaxValue : SERVICE_HOST_IDLE_TIMEOUT_MINUTES , 0 ) ) )
                                {
                                    // If it has, then disconnect it and remove it from the requestor list.
                                    Logger.Info ( string.Format ( "A responder for Address: {0}, Port: {1} has not received activity. Will shutdown this responder and connect a new one." , address , port ) );

                                    // Reached when lastActivity is at or before now minus the idle
                                    // timeout. With a 5 minute timeout, a responder last active 6
                                    // minutes ago qualifies and one active 4 minutes ago does not.
                                    // Shutdown and replacement start as two independent tasks, so
                                    // the new responder may connect before the old one has
                                    // finished closing.
                                    Logger.Info ( string.Format ( "Starting a task to disconnect the responder at Address: {0}, Port: {1}" , address , port ) );
                                    // ShutdownResponder removes the responder from both the
                                    // activity table and the list before waiting for it to stop,
                                    // so the next pass does not pick it again.
                                    Task.Run ( () => 
                                    {
                                        try
                                        {
                                            this.ShutdownResponder ( r );
                                        }
                                        catch ( OperationCanceledException )
                                        {
                                            Logger.Info ( string.Format ( "The responder shutdown has been canceled. This may be because the service host is being shutdown. The operation has been stopped. Address: {0}, Port {1}" , address , port ) );
                                        }
                                        catch ( Exception ex )
                                        {
                                            Logger.Warn ( "A responder for this service host failed to shutdown." , ex );
                                        }
                                    } );

                                    // Connect a new responder for this requestor. This is done asynchronously.
                                    Logger.Info ( string.Format ( "Starting a task to connect the responder for Address: {0}, Port: {1}" , address , port ) );
                                    // The replacement does not wait for the shutdown task. If its
                                    // connect fails, it removes its own activity entry, and a
                                    // later pass handles the address through the no-responder
                                    // branch.
                                    Task.Run ( () =>
                                    {
                                        try
                                        {
                                            this.LaunchResponder ( uri );
                                        }
                                        catch ( OperationCanceledException )
                                        {
                                            Logger.Info ( string.Format ( "The responder connect has been canceled. This may be because the service host is being shutdown. The operation has been stopped. Address: {0}, Port {1}" , address , port ) );
                                        }
                                        catch ( Exception ex )
                                        {
                                            Logger.Warn (
                                                string.Format ( "An error occurred while trying to connect the responder for Address: {0}, Port: {1}" , address , port ) ,
                                                ex );
                                        }
                                    } );
                                }
                                else if ( Logger.IsDebugEnabled )
                                {
                                    Logger.Debug ( "This responder has not timed out." );
                                }
                            }
                        }
                    }

                }

                Logger.Info ( "Completed iteration of responder activity monitor." );
                // The sleep between passes ignores the debugger and always lasts the configured
                // idle period.
                try
                {
                    Task
                    .Delay ( SERVICE_HOST_IDLE_TIMEOUT_MINUTES * 60000)
                    .Wait ( this._serviceHostCancelToken.Token );
                }
                catch ( OperationCanceledException )
                {
                    Logger.Info ( "The responder activity monitor was shutdown while sleeping. The activity monitor will shutdown." );
                }
            }

            Logger.Info ( "Exited responder activity monitor." );
        }

        /// <summary>
        /// Detaches a responder from the host. Its activity entry and its list membership go first,
        /// then ShutdownAsync is awaited under the host token. The connect and disconnect handlers
        /// are removed only after a completed shutdown. Cancellation is rethrown explicitly, and
        /// other exceptions also propagate to the calling task, which logs them.
        /// </summary>
        private void ShutdownResponder ( ResponderEndpoint re )
        {
            try
            {
                var objectId = re.GetHashCode ();
                var address = re.RemoteAddress;
                var port = re.RemotePort;
                Logger.Info ( string.Format ( "Responder Object: {0} - Started task to clean up the responder at Address: {1}, Port: {2}" , objectId , address , port ) );

                DateTime tmpDt;
                // Removing the activity entry first keeps the monitor from judging this responder
                // again while its shutdown is in progress.
                this._responderActivity.TryRemove ( re , out tmpDt );

                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( string.Format ( "Responder Object: {0} - Removing the old responder from our set of active responders." , objectId ) );
                }

                // Once removed from the list, the responder is no longer part of the set that
                // Close shuts down.
                this._responders.Remove ( re );

                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( string.Format ( "Responder Object: {0} - Shutting down the old responder." , objectId ) );
                }

                // Wait(CancellationToken) throws OperationCanceledException if Close cancels the
                // host token before the shutdown finishes; the handlers then stay attached.
                re.ShutdownAsync ().Wait ( this._serviceHostCancelToken.Token );

                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( string.Format ( "Responder Object: {0} - Shutdown succeeded." , objectId ) );
                }

                re.ProxyDisconnected -= ce_ProxyDisconnected;
                re.ProxyConnected -= ce_ProxyConnected;
            }
            catch ( OperationCanceledException )
            {
                throw;
            }
        }

        /// <summary>
        /// Constructs a responder for one requestor address, attaches handlers and waits for it to
        /// connect. Only then is it added to _responders and the success flag set. Every other exit
        /// that has a constructed responder goes through the finally block, which removes it from
        /// the activity table and the list, shuts it down and detaches its handlers. Construction
        /// failures and OutOfMemoryException are rethrown; timeouts, cancellation and other connect
        /// errors are logged and swallowed.
        /// </summary>
        private void LaunchResponder ( Uri uri )
        {
            bool success = false;
            ResponderEndpoint re = null;
            var address = uri.Host;
            // The port is kept as text because ResponderEndpoint receives it as a string and the
            // monitor compares RemotePort as text.
            var port = Convert.ToString ( uri.Port );

            try
            {
                Logger.Info ( string.Format ( "Connecting a new responder. Address: {0}, Port: {1}" , address , port ) );

                #region Construct responder and set up events.

                try
                {
                    Logger.Info ( string.Format ( "Constructing responder {0}:{1}" , uri.Host , uri.Port ) );
                    // The parameters come straight from the host's constructor, so a bad address,
                    // message type list or thread count surfaces here.
                    re = new ResponderEndpoint ( address , port , this.MessageTypesHandled , this.ServiceFriendlyName , this.MinThreads );

                    var objectID = re.GetHashCode ();

                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( string.Format ( "Responder Object: {0} - Constructed new responder." , objectID ) );
                    }
                    
                    // The timestamp is recorded before connecting. While the connect is in
                    // progress, the monitor therefore sees an entry for this address and does not
                    // launch a second responder for it in that pass.
                    this._responderActivity.TryAdd ( re , DateTime.UtcNow );
                }
                catch ( Exception )
                {
                    // Log fatal externally.
                    Logger.Fatal ( "Error constructing Responder. Check that params passed to ServiceHost constructor are correct." );

                    // Rethrow the original exception.
                    throw;
                }

                #endregion Construct responder and set up events.

                #region Start responder.

                // Try to connect and start the responder
                try
                {
                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( string.Format ( "Connecting the new responder to: Address: {0}, Port: {1}" , address , port ) );
                    }

                    // Register for responder events, then try to connect and start the Responder.
                    re.MessageReceived += ce_MessageReceived;
                    // Handlers are attached before ConnectAsync starts, so they are in place for
                    // any event the responder raises while connecting.
                    re.ProxyDisconnected += ce_ProxyDisconnected;
                    re.ProxyConnected += ce_ProxyConnected;
                    // Task.Wait(int, CancellationToken) takes HOST_RECONNECT_TIMEOUT as
                    // milliseconds. It throws OperationCanceledException when Close cancels the
                    // host token, and the handler below logs that.
                    re.ConnectAsync ().Wait ( HOST_RECONNECT_TIMEOUT , this._serviceHostCancelToken.Token );

                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( string.Format ( "New responder is connected to: Address: {0}, Port: {1}" , address , port ) );
                    }

                    // The responder enters the list only after the connect wait has returned.
                    this._responders.Add ( re );
                    success = true;
                    // Returning from inside the try still runs the finally block, where success
                    // being true skips the cleanup.
                    return;
                }
                catch ( TimeoutException )
                {
                    Logger.Warn ( string.Format ( "Timed out trying to connect responder for: Address: {0}, Port: {1}. Shutting down this responder." , address , port ) );
                }
                catch ( OperationCanceledException )
                {
                    Logger.Info ( "The responder activity monitor was shutdown during the responder connection attempt. The operation has been stopped and the activity monitor will shutdown." );
                }
                catch ( OutOfMemoryException )
                {
                    // Memory usage is logged before rethrowing. The finally block still runs and
                    // tries to shut the responder down.
                    Logging.LogMemoryUsage ();
                    throw;
                }
                catch ( Exception ex )
                {
                    Logger.Warn ( string.Format ( "Failed to connect to responder on: Address: {0}, Port: {1}" , address , port ) , ex );
                }
                #endregion Start responder.
            }
            finally
            {
                // If the connect attempt failed, then we need to clean up resources.
                if ( !success && re != null )
                {
                    // Runs for any failure after construction, including cancellation. When
                    // construction itself failed, re is null and there is nothing to clean up.
                    DateTime tmpDt;

                    // Remove the responder from the activity lists.
                    this._responderActivity.TryRemove ( re , out tmpDt );

                    // Responder wasn't started. Shut it down.
                    try
                    {
                        // Remove from our responder list, if it is there.
                        // If we got here because we failed to add to the responder list, then the Remove operation isn't doing anything,
                        // but we ensure it wasn't added.
                        if ( _responders.Contains ( re ) )
                        {
                            // Removal and shutdown sit in separate try blocks, so a failure while
                            // removing from the list does not prevent the shutdown attempt.
                            _responders.Remove ( re );
                        }
                    }
                    catch (Exception ex)
                    {
                        var objectId = re.GetHashCode ();
                        Logger.Warn ( string.Format ( "Responder: {0} - Unable to remove the new responder from the _responders dictionary." , objectId ) , ex );
                    }

                    try
                    {
                        // Connect failed. Will shut down this responder.
                        re.ShutdownAsync ().Wait ( this._serviceHostCancelToken.Token );

                        // Unregister events for this responder.
                        re.MessageReceived -= ce_MessageReceived;
                        // Handlers are detached only after ShutdownAsync completes. If the
                        // shutdown wait throws, they stay attached and the warning below is
                        // logged.
                        re.ProxyDisconnected -= ce_ProxyDisconnected;
                        re.ProxyConnected -= ce_ProxyConnected;
                    }
                    catch ( Exception ex )
                    {
                        Logger.Warn ( "A responder failed to shutdown after a failed connection attempt. Will log the exception and continue." , ex );
                    }
                }
            }
        }

        /// <summary>
        /// Handles the MessageReceived event for Responders.
        /// </summary>
        /// <param name="sender">
        /// A <see cref="ResponderEndpoint" /> instance used to retrieve an instance of <see cref="TServiceHost" /> and invoke the service operation
        /// contained in the received message.
        /// </param>
        /// <param name="args">
        /// The <see cref="MessageEventArgs" /> containing the received message.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para>
        /// <paramref name="sender" /> is null.
        /// </para>
        /// <para>OR</para>
        /// <para>
        /// <paramref name="args" /> is null.
        /// </para>
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <para>
        /// <paramref name="sender" /> is not a responder (of type <see cref="ResponderEndpoint" />).
        /// </para>
        /// <para>OR</para>
        /// <para><paramref name="args" /> does not contain a message.</para>
        /// </exception>
        private void ce_MessageReceived ( object sender , MessageEventArgs args )
        {
            // Validates and routes one received message. In order, it drops the message when the
            // host is shutting down, rejects a null or non-responder sender and a null args or
            // message, and shuts down a responder whose message lacks the hosting version header.
            // It then either answers a health request or runs a service call. Both kinds of work
            // run on thread-pool tasks, so the event handler returns quickly. A service call
            // raises the pending-response count here, and whichever path sends its reply lowers it
            // in a finally block.
            var messageId = (args != null && args.Message != null) ? args.Message.Id : Guid.Empty;

            if ( Logger.IsDebugEnabled )
            {
                Logger.Debug ( string.Format ( "Received message {0}" , messageId ) );
            }

            // Checked first, so nothing is reported once shutdown has begun, not even a null
            // sender. At this point messageId is Guid.Empty when args or its message is null.
            if ( _shuttingDown )
            {
                Logger.Warn ( string.Format ( "Message Id: {0} - A message leaked through the responder after shutdown. Bayonet should not allow this state to occur. This may be an internal issue within Bayonet." , messageId ) );
                return;
            }

            if ( sender == null )
            {
                Logger.Error ( string.Format ( "Message Id: {0} - sender is null. This is an invalid value for the MessageReceived event. There is no responder to use to respond back to this message. Bayonet should not allow this state to occur. This may be an internal issue within Bayonet." , messageId ) );

                // In the unlikely event our response message was null, we can't response to the requestor.
                // There is no responder to attempt to respond from.
                if ( messageId != Guid.Empty )
                {
                    Logger.Error ( string.Format ( "Message Id: {0} - The message id for this failed message is: {0}" , messageId ) );
                    throw new ArgumentNullException ( 
                        string.Format ( 
                            "sender is null. This is an invalid value for the MessageReceived event. There is no responder to use to respond back to this message. Message id: {0}" ,
                            messageId )
                        );
                }

                // Reached when sender is null and messageId is Guid.Empty, which means args or its
                // message is also null; the handler returns without throwing.
                return;
            }

            if ( !( sender is ResponderEndpoint ) )
            {
                // something is really wrong here!
                Logger.Fatal ( 
                    string.Format ( 
                        "Message Id: {0} - sender is not a responder. This is invalid for the MessageReceived event for a Responder. Bayonet should not allow this state to occur. This may be an internal issue within Bayonet." , 
                        messageId ) );
                throw new ArgumentException ( "sender is not a responder. This is invalid for the MessageReceived event for a Responder. Bayonet should not allow this state to occur. This may be an internal issue within Bayonet." );
            }

            if ( args == null )
            {
                Logger.Fatal ( string.Format ( "Message Id: {0} - args is null. This is an invalid value for the MessageReceived event. Bayonet should not allow this state to occur. This may be an internal issue within Bayonet." , messageId ) );
                throw new ArgumentNullException ( 
                    "args" , 
                    "Args is null. This is an invalid value for the MessageReceived event. Bayonet should not allow this state to occur. This may be an internal issue within Bayonet." );
            }

            if ( args.Message == null )
            {
                Logger.Fatal ( 
                    string.Format ( 
                        "Message Id: {0} - args.Message is null. This is an invalid value for the MessageReceived event. MessageReceived should contain a message. Bayonet should not allow this state to occur. This may be an internal issue within Bayonet." , 
                        messageId ) );
                throw new ArgumentException ( "args.Message is null. This is an invalid value for the MessageReceived event. MessageReceived should contain a message. Bayonet should not allow this state to occur. This may be an internal issue within Bayonet." );
            }

            if ( !args.Message.HasHeader ( "BAYONET_HOSTING_V1_0" ) )
            {
                // A message without the hosting version header gets no reply. The responder that
                // delivered it is shut down on a separate task, so this handler does not block.
                Task.Run ( 
                    () =>
                    {
                        ResponderEndpoint r = (ResponderEndpoint) sender;
                        Logger.Warn ( string.Format ( "Message Id: {0} - This service is receiving messages that have a version mismatch. The Remote address and port is: {1} and {2} respectively. Shutting down the responder." , messageId , r.RemoteAddress , r.RemotePort ) );
                        r.ShutdownAsync ().Wait ();
                    } );
                return;
            }

            // The null, type and version conditions were all settled by the checks above, so in
            // practice this branch depends only on the health status header. Health requests never
            // touch the pending-response count.
            if ( sender != null && 
                 sender is ResponderEndpoint && 
                 args != null && 
                 args.Message != null && 
                 args.Message.HasHeader ( "BAYONET_HOSTING_V1_0" ) &&
                 args.Message.HasHeader ( "HEALTH_STATUS_REQUEST" ) )
            {
                Logger.Info ( "Received a health status request." );
                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( string.Format ( "Message Id: {0} - Spin off a task to get and send health status." , messageId ) );
                }

                // The health status work runs on its own task. Any exception is logged there,
                // since GetHealthStatus itself sends a fallback status for most failures.
                Task.Run ( () => 
                           {
                               try
                               {
                                   this.GetHealthStatus ( (ResponderEndpoint) sender , args.Message );
                               }
                               catch ( Exception ex )
                               {
                                   Logger.Warn ( string.Format ( "Message Id: {0} - Get health status request failed." , messageId ) , ex );
                               }
                           } );
            }
            else if ( sender != null && 
                 sender is ResponderEndpoint && 
                 args != null && 
                 args.Message != null && 
                 args.Message.HasHeader ( "BAYONET_HOSTING_V1_0" ) )
            {
                // We just faithfully received this message. Notify that we have a message that will require a response.
                // This operation is thread-safe.
                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( string.Format ( "Message Id: {0} - This message cleared validation. Increasing the pending response counter." , messageId ) );
                }

                // The call is counted before the instance lookup, so Close also waits for a call
                // that ends in the no-instance fault below.
                IncrementPendingResponseCount ();

                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( string.Format ( "Message Id: {0} - Get the service instance we want to use to handle this received message." , messageId ) );
                }

                // Get a service instance. We might get back a null service instance if we have no service instance that the balancer might find.
                // We want to simply return a fault back to the requestor when this happens.
                TServiceType serviceInstance = GetServiceInstance ();

                // A null comes back only when the balancer holds no items, for example when a
                // message arrives before Open has created the instance.
                if ( serviceInstance != null )
                {
                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( string.Format ( "Message Id: {0} - Spin off a task to execute service operation contained in this message." , messageId ) );
                    }

                    // ExecuteServiceOperation sends the reply and lowers the pending count in its
                    // own finally block, so nothing here needs to decrement.
                    Task.Run ( () =>
                               {
                                   try
                                   {
                                       ExecuteServiceOperation ( (ResponderEndpoint) sender , serviceInstance , args.Message );
                                   }
                                   catch ( Exception ex )
                                   {
                                       Logger.Warn ( string.Format ( "Message Id: {0} - Operation execution failed." , messageId ) , ex );
                                   }
                               } );
                }
                else
                {
                    // The received message is kept only to build a response from. Its method name
                    // header is read for logging and for HandleServiceException.
                    Message response = args.Message;

                    Logger.Error ( 
                        string.Format ( 
                            "Message Id: {0} - No service instance was found in the service host. There is either a bug in Bayonet or the Service type's (type: {1}) constructor is taking too long to complete."
                            , messageId
                            , typeof (TServiceType).Name ) );

                    // Get the method name for the requested service operation.
                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( string.Format ( "Message Id: {0} - Identifying the service operation name." , messageId ) );
                    }

                    var methodName = response.GetHeaderValue ( "SVC_METHOD_NAME" );
                    Logger.Info ( 
                        string.Format ( "Message Id: {0} - Caller was attempting operation: {1}" , messageId , methodName ) );

                    try
                    {
                        // Get an empty response message to construct headers in.
                        if ( Logger.IsDebugEnabled )
                        {
                            Logger.Debug ( string.Format ( "Message Id: {0} - Creating a response message from the received message." , messageId ) );
                        }

                        Message responseMessage = response.CreateResponse ();

                        Logger.Info ( string.Format ( "Message Id: {0} --> Response Message Id: {1}" , messageId , responseMessage.Id ) );

                        Logger.Info ( 
                            string.Format ( "Message Id: {0} - Sending a FaultException back to the remote endpoint." , messageId ) );

                        // The fault is wrapped in a FaultException<ServiceFault>, so
                        // HandleServiceException takes its first branch and serializes this
                        // ServiceFault unchanged into the response content, with IsFault set.
                        ServiceFault vcvFault = new ServiceFault
                        {
                            Message = "Unable to complete service operation. The service host has no instance with which to service this request." ,
                            Type = FaultType.Unknown
                        };
                        HandleServiceException ( 
                            methodName ,
                            responseMessage ,
                            new FaultException <ServiceFault>(vcvFault) );
                        ( (ResponderEndpoint) sender ).SendResponseAsync ( responseMessage ).Wait ();
                    }
                    catch ( Exception ex )
                    {
                        Logger.Warn ( "Failed to send response to remote endpoint." , ex );
                    }
                    finally
                    {
                        // The count is lowered in a finally block, so it drops even when building
                        // or sending the fault fails.
                        if ( Logger.IsDebugEnabled )
                        {
                            Logger.Debug ( string.Format ( "Message Id: {0} - Response sent. Decrement the pending response counter." , messageId ) );
                        }

                        // If we get a response back from the remote endpoint, we mark this message as being processed and remove it from the tracking queue.
                        DecrementPendingResponseCount ();
                        Logger.Info ( 
                            string.Format ( 
                                "Message Id: {0}, Operation: {1} - Completed executing service operation." , messageId , methodName ) );
                    }
                }
            }

            if ( Logger.IsDebugEnabled )
            {
                Logger.Debug ( string.Format ( "Message Id: {0} - Message processed." , messageId ) );
            }
        }

        /// <summary>
        /// Answers a health request. The request content is a string dictionary whose visitedNodes
        /// entry holds a serialized list of node ids. If HealthMonitor finds this host already on
        /// that list, the host replies with the status HealthMonitor hands back and does not
        /// recurse into its dependencies again. Otherwise it gathers the HealthMonitor status, asks
        /// each IStatusProvider instance for its status in parallel (using a cache), merges the
        /// results and replies. InvalidOperationException and cancellation are logged without a
        /// reply; any other failure sends a not-functional status for the host.
        /// </summary>
        private void GetHealthStatus(ResponderEndpoint responderEndpoint , Message message)
        {
            Logger.Info ( string.Format ( "{0}: Begin" , MethodInfo.GetCurrentMethod ().Name ) );

            // These argument checks sit outside the try, so a null argument reaches the calling
            // task as an exception instead of producing a fallback reply.
            if ( responderEndpoint == null )
            {
                throw new ArgumentNullException ( "responderEndpoint" );
            }

            if ( message == null )
            {
                throw new ArgumentNullException ( "message" );
            }

            try
            {
                // Get the id of the incoming message.
                var messageId = message.Id;

                // Get the parapeters.
                Logger.Info ( string.Format ( "Message Id: {0} - Starting parameter deserialization from the Message instance. Deserializing the Dictionary<string,string>." , messageId ) );

                // A new serializer is created for each request; the same instance decodes both the
                // dictionary and the node list.
                var serializer = new DefaultSerializer ();
                var paramsDictionary = ExtractParamsDictionary ( message , serializer );

                // A request without a visitedNodes entry makes the indexer throw
                // KeyNotFoundException, which the last catch below turns into a not-functional
                // reply.
                var serializedVisitedNodesCol = paramsDictionary["visitedNodes"];

                var visitedNodes = serializer.Deserialize<List<Guid>>(serializedVisitedNodesCol);

                ServiceStatus healthStatus;

                // If this node has already been visited for this status operation, we don't recursively call into our
                // dependencies to generate status.
                if ( HealthMonitor.HasVisitedAppDomain ( visitedNodes , this.GetHashCode () , typeof ( TServiceType ) , out healthStatus ) )
                {
                    // HasVisitedAppDomain receives this host's hash code and service type, and
                    // fills healthStatus for the reply when the list already holds this node.
                    Logger.Info ( "This node has been visited previously. Will send a simple connection-is-valid status response." );
                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( "Sending status." );
                    }
                    this.SendHealthStatusReply ( responderEndpoint , message , healthStatus );
                    return;
                }

                // Status was not once at this node. Need to recursively generate status for this node and its dependencies.
                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( "This node has not been visited previously. Will generate status." );
                }

                try
                {
                    // get overall service functionality status
                    Logger.Info ( "Triggering HealthMonitor.GetHealthStatus" );
                    // visitedNodes is passed by reference, so HealthMonitor can replace or extend
                    // the list that the per-instance calls below receive.
                    var bayonetProxyStatus = HealthMonitor.GetHealthStatusInternalOnly ( ref visitedNodes );
                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( "HealthMonitor.GetHealthStatus returned." );
                    }

                    #region Service, and Resource Status

                    ICollection<TServiceType> serviceInstances = null;
                    // Results are gathered in a ConcurrentList because the callbacks below add to
                    // it from several threads at once.
                    ConcurrentList<ServiceStatus> serviceStatusResults = new ConcurrentList<ServiceStatus> ();

                    try
                    {
                        if ( Logger.IsDebugEnabled )
                        {
                            Logger.Debug ( "Waiting on _balancerItemsLock." );
                        }

                        // The read lock is held only while the Items reference is copied out; the
                        // instances are enumerated after the lock is released.
                        this._balancerItemsLock.EnterReadLock ();

                        if ( Logger.IsDebugEnabled )
                        {
                            Logger.Debug ( "Obtained _balancerItemsLock." );
                        }

                        serviceInstances = this._balancer.Items;
                    }
                    catch ( Exception ex )
                    {
                        // If reading the items fails, one not-functional status under the host's
                        // own status id stands in for all instances. The empty list then makes the
                        // parallel step do nothing.
                        Logger.Warn ( "There was a failure attempting to retrieve balancer items. Will inject a not-functional status." , ex );

                        // Generate a not-functional status for this state instead.
                        // Inject guid here so this is race-condition safe.
                        var notFunctionalStatus = ServiceStatus.CreateNotFunctionalStatus ( _statusGuid , this.GetHashCode () , typeof( TServiceType ) );
                        serviceStatusResults.Add ( notFunctionalStatus );

                        serviceInstances = new List<TServiceType> ();
                    }
                    finally
                    {
                        if ( Logger.IsDebugEnabled )
                        {
                            Logger.Debug ( "Releasing _balancerItemsLock." );
                        }

                        this._balancerItemsLock.ExitReadLock ();
                    }
      
                    // now process each individual service status in parallel
                    Parallel.ForEach ( serviceInstances , ( serviceInstance ) =>
                    {
                        // Instances that are null or do not implement IStatusProvider add nothing.
                        // If no instance adds anything, the HealthMonitor status is sent alone
                        // below.
                        if ( serviceInstance != null && serviceInstance is IStatusProvider )
                        {
                            var serviceObjectId = serviceInstance.GetHashCode ();
                            var statusProvider = (IStatusProvider) serviceInstance;

                            // StatusGuid is read before the call, so the fallback status keeps the
                            // instance's id even when the call throws.
                            var cachedStatusGuid = statusProvider.StatusGuid;

                            // A cached status found under the instance's StatusGuid is reused
                            // instead of calling the instance again.
                            if ( !HealthMonitor.TryGetFromCache ( statusProvider.StatusGuid, out ServiceStatus cachedServiceStatus ) ) // served by an unexpired cached status
                            {
                                ServiceStatus serviceStatus = null;
                                Logger.Info ( "No cached status was found. Will generate status." );

                                try
                                {
                                    Logger.Info ( string.Format ( "Calling GetHealthStatus on the hosted instance for this ServiceHost. Instance hash code: {0}" , serviceObjectId ) );
                                    // The stopwatch times only the instance's own GetHealthStatus
                                    // call. The elapsed milliseconds are then passed to
                                    // OverrideLatencies on the returned status.
                                    var sw = Stopwatch.StartNew ();
                                    serviceStatus = statusProvider.GetHealthStatus ( bayonetProxyStatus , ref visitedNodes);
                                    var testResponseTime = sw.ElapsedMilliseconds;
                                    Logger.Info ( "Obtained a health status from the hosted service instance." );
                                    if ( serviceStatus != null )
                                    {
                                        if ( Logger.IsDebugEnabled )
                                        {
                                            Logger.Debug ( string.Format ( "Service Instance Hash: {0}, ServiceStatus: {1}" , serviceObjectId , serviceStatus.ToLog () ) );
                                        }

                                        serviceStatus.OverrideLatencies ( testResponseTime );
                                        serviceStatusResults.Add ( serviceStatus );
                                    }
                                    else
                                    {
                                        // A null status is logged and contributes nothing to the
                                        // merge.
                                        Logger.Info ( string.Format ( "Service Instance Hash: {0}. Null service status received." , serviceObjectId ) );
                                    }
                                    return;
                                }
                                catch ( Exception ex )
                                {
                                    // A provider that throws is reported as not functional under
                                    // its own StatusGuid. One failing instance therefore still
                                    // yields a status for the merge instead of failing the whole
                                    // request.
                                    Logger.Warn ( string.Format ( "One of the service instances threw an exception while trying to generate status. Will generate a not functional status. Instance hash code: {0}" , serviceObjectId ) , ex );

                                    // Fallback. If we failed to generate the status from the hosted instance, then we will inject a not functional
                                    // status instead.
                                    serviceStatus = ServiceStatus.CreateNotFunctionalStatus ( cachedStatusGuid , serviceObjectId , typeof ( TServiceType ) );
                                    serviceStatusResults.Add ( serviceStatus );

                                    return;
                                }
                                finally
                                {
                                    // Whatever status this attempt produced, including the
                                    // not-functional fallback, is offered to the cache. The return
                                    // statements above still run this finally block.
                                    HealthMonitor.TryAddToCache ( serviceStatus );
                                }
                            }
                            else
                            {
                                Logger.Info ( "Found a cached status and adding it to the list of service instance status results." );
                                serviceStatusResults.Add ( cachedServiceStatus );
                            }
                        }
                    } );

                    // With two instance statuses, for example, MergeSiblings combines them under
                    // the ForceLowestFunctionality strategy into one status. That status is then
                    // relabelled with this host's hash code, the service type name and
                    // _statusGuid, so it stands for the host rather than for any one instance.
                    if ( serviceStatusResults.Count > 0 )
                    {
                        Logger.Info ( "At least one service status was found. Will merge the status for the various instances, and then send the merged status." );
                        var mergedServiceStatus = ServiceStatus.MergeSiblings ( MergeStrategy.ForceLowestFunctionality, serviceStatusResults.ToArray () );
                        mergedServiceStatus.ComponentHashCode = this.GetHashCode ();
                        mergedServiceStatus.ComponentTypeName = typeof ( TServiceType ).Name;
                        mergedServiceStatus.StatusGuid = _statusGuid;

                        if ( Logger.IsDebugEnabled )
                        {
                            Logger.Debug ( string.Format ( "After merge. ServiceStatus: {0}" , mergedServiceStatus.ToLog () ) );
                        }

                        this.SendHealthStatusReply ( responderEndpoint , message , mergedServiceStatus );
                    }
                    else
                    {
                        // No instance produced a status, so the reply is the status HealthMonitor
                        // returned above.
                        Logger.Info ( "No service status was found. Will simply send the status returned by the HealthMonitor for this app domain." );
                        if ( Logger.IsDebugEnabled )
                        {
                            Logger.Debug ( string.Format ( "bayonetProxyStatus. ServiceStatus: {0}" , bayonetProxyStatus.ToLog () ) );
                        }
                        this.SendHealthStatusReply ( responderEndpoint , message , bayonetProxyStatus );

                    }
                    #endregion Service, and Resource Status
                }
                catch (Exception)
                {
                    Logger.Info ( "An error occurred while attempting to generate a new status for this ServiceHost." );
                    // Rethrown so that the outer handlers decide between only logging and sending
                    // the fallback status.
                    throw;
                }
            }
            catch ( InvalidOperationException ex )
            {
                // InvalidOperationException and OperationCanceledException end the request with no
                // reply, so the requestor gets no status from this host.
                Logger.Info ( "A non-retryable exception occurred." , ex );
            }
            catch ( OperationCanceledException ex )
            {
                Logger.Info ( "The send operation was canceled." , ex );
            }
            catch ( Exception ex )
            {
                Logger.Warn ( "An error occurred generating status. Will send a generic not-functional status for this service host." , ex );

                try
                {
                    // This last-ditch status is labelled with the WCF ServiceHost type rather than
                    // TServiceType. A failure to send it is only logged.
                    var notFunctionalStatus = ServiceStatus.CreateNotFunctionalStatus ( this._statusGuid , this.GetHashCode () , typeof ( System.ServiceModel.ServiceHost ) );
                    SendHealthStatusReply ( responderEndpoint , message , notFunctionalStatus );
                }
                catch ( Exception ex2 )
                {
                    Logger.Info ( "Our attempt at sending a last-ditch not-functional status failed. Giving up on sending status." , ex2 );
                }
            }
            finally
            {
                Logger.Info ( string.Format ( "{0}: End" , MethodInfo.GetCurrentMethod ().Name ) );
            }
        }

        /// <summary>
        /// Serializes the status into a response built from the request and blocks until the
        /// responder has sent it. Serialization and send failures are logged at info level and
        /// never rethrown, so callers cannot tell whether the reply went out.
        /// </summary>
        private void SendHealthStatusReply ( ResponderEndpoint responderEndpoint , Message originalMessage , ServiceStatus status )
        {
            Guid messageId = originalMessage.Id;

            #region Send back response to requestor

            try
            {
                DefaultSerializer serializer = new DefaultSerializer ();

                // Get an empty response message to construct headers in.
                Message responseMessage = originalMessage.CreateResponse ();
                // The serialized status is the whole content, and no fault flag is set, even for a
                // not-functional status.
                responseMessage.Content = serializer.Serialize ( status );

                Guid responseMessageId = responseMessage.Id;

                Logger.Info ( 
                    string.Format ( "Message Id: {0} --> Response Message Id: {1}" , messageId , responseMessageId ) );
                Logger.Info ( 
                    string.Format ( 
                        "Message Id: {0} - Sending the response back to the remote endpoint." , messageId ) );
                responderEndpoint.SendResponseAsync ( responseMessage ).Wait ();

                Logger.Info ( 
                    string.Format ( "Message Id: {0}, Response sent. Completed sending health status." , messageId ) );
            }
            catch ( Exception ex )
            {
                Logger.Info ( string.Format ( "Message Id: {0} - Failed to send response to remote endpoint." , messageId ) , ex );
            }
            #endregion Send back response to requestor
        }

        /// <summary>
        /// Runs one service call on a thread-pool task. It refreshes the responder's activity time
        /// and resolves the method named in the request header on ServiceType. It rebuilds each
        /// argument from the serialized dictionary, validates reference-type arguments, checks
        /// authorization and invokes the method. The response carries either the serialized return
        /// value or a fault. The outer finally lowers the pending-response count on every exit,
        /// including early returns and thrown exceptions.
        /// </summary>
        private void ExecuteServiceOperation ( ResponderEndpoint responder , TServiceType serviceInstance , Message m )
        {
            // Get the id of the incoming message.
            var messageId = Guid.Empty;

            try
            {
                // Done before any validation, so even a malformed request counts as activity and
                // keeps the monitor from treating this responder as idle.
                this.RecordRequestActivity ( responder );

                if ( m == null )
                {
                    throw new ArgumentNullException ( "m" , "Message m cannot be null." );
                }

                // messageId stays Guid.Empty in log lines until the message is known to be
                // non-null.
                messageId = m.Id;

                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( string.Format ( "Message Id: {1} - Executing service operation on responder {0}" , responder.EndpointName , messageId ) );
                }

                if ( !m.HasHeader ( "SVC_METHOD_NAME" ) )
                {
                    // Thrown out of this method without a response. The calling task logs it, and
                    // the outer finally still lowers the pending count.
                    throw new ArgumentException ( "The message m contains no service operation identifier. There is no service operation to execute." );
                }

                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( string.Format ( "Message Id: {0} - Creating a new serializer instance." , messageId ) );
                }

                var serializer = new DefaultSerializer ();

                // Get the method name for the requested service operation.
                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( string.Format ( "Message Id: {0} - Identifying the service operation name." , messageId ) );
                }

                var methodName = m.GetHeaderValue ( "SVC_METHOD_NAME" );

                Logger.Info (
                    string.Format (
                        "Message Id: {0} - Executing operation: {1}" , messageId , methodName ) );

                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( string.Format ( "Message Id: {0} - Searching the type for matching method name." , messageId ) );
                }

                // The lookup is case-insensitive over public instance methods, so a header value
                // of getorder finds GetOrder. If several overloads share the name, GetMethod
                // throws AmbiguousMatchException, which leaves this method without a response.
                MethodInfo methodInfo = ServiceType.GetMethod (
                        methodName , BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase );

                if ( methodInfo == null )
                {
                    // An unknown operation name shuts down the responder that carried the request,
                    // and no reply is sent.
                    Logger.Warn (
                    string.Format ( "Message Id: {1} - An operation was requested which is not supported by this service. The operation requested was: {0}. The Remote address and port is: {2} and {3} respectively. Shutting down the responder." , methodName , messageId , responder.RemoteAddress , responder.RemotePort ) );

                    // Shutdown this responder as it's serviec is faulted.
                    responder.ShutdownAsync ().Wait ();

                    return;
                }

                // Deserialize the parameter dictionary.
                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( string.Format ( "Message Id: {0} - Starting parameter deserialization from the Message instance. Deserializing the Dictionary<string,string>." , messageId ) );
                }

                // The content must deserialize to a string-to-string dictionary that maps
                // lowercase parameter names to serialized values. A failure here propagates
                // without a response.
                var paramsDictionary = ExtractParamsDictionary ( m , serializer );

                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( string.Format ( "Message Id: {0} - Params dictionary deserialized." , messageId ) );
                }

                // Get the collection of parameter values to pass to this service.
                var methodParams = methodInfo.GetParameters ();
                // Array positions follow the method's declared parameter order, which is the order
                // Invoke expects.
                var parameterValues = new object [ methodParams.Length ];

                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( 
                        string.Format (
                            "Message Id: {1} - Iterating over params for service method {0}. Grabbing parameter values from the parameter dictionary." , methodName , messageId ) );
                }

                // Getting each parameter's value.
                for ( int i = 0 ; i < methodParams.Length ; i++ )
                {
                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( 
                            string.Format (
                                "Message Id: {1} - Processing parameter #: {0}" , i , messageId ) );
                    }

                    var methodParam = methodParams [ i ];
                    
                    var methodParamName = methodParam.Name;

                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( string.Format ( "Message Id: {1} - Parameter name is: {0}" , methodParamName , messageId ) );
                    }

                    // Dictionary keys are matched against the lowercased parameter name; for
                    // example, a parameter named orderId is looked up under orderid.
                    var lowercaseMethodName = methodParam.Name.ToLower ();

                    // The value of the parameter.
                    object parameterValue = null;

                    // If we find this parameter in the dictionary, then deserialize the value.s
                    if ( paramsDictionary.ContainsKey ( lowercaseMethodName ) )
                    {
                        if(Logger.IsDebugEnabled)
                        {
                            Logger.Debug ( string.Format ( "Message Id: {0} - Parameter was found in the dictionary. Grabbing the serialized data." , messageId ) );
                        }

                        // A key that is present with a null value yields a null argument without
                        // calling the serializer.
                        var serializedValue = paramsDictionary [ lowercaseMethodName ];

                        try
                        {
                            if ( Logger.IsDebugEnabled )
                            {
                                Logger.Debug ( string.Format ( "Message Id: {0} - Deserializing the found parameter." , messageId ) );
                            }

                            // If this is a null instance to deserialize, keep it null.
                            parameterValue = serializedValue == null ? null : serializer.Deserialize ( methodParam.ParameterType, serializedValue);

                            if ( Logger.IsDebugEnabled )
                            {
                                Logger.Debug ( string.Format ( "Message Id: {0} - Successfully deserialized parameter value." , messageId ) );
                            }
                        }
                        catch ( Exception ex )
                        {
                            var errorMessage = string.Format ( "Message Id: {1} - Parameter {0} - Unable to deserialize found parameter value. This indicates a severe error in Bayonet or a mismatch in service contracts. Either serialization is incorrect, contracts mismatch, or there was a data transfer error." ,
                                methodParamName , messageId );
                            Logger.Error ( errorMessage , ex );
                            // A value that cannot be read as the parameter's type aborts the call
                            // with ArgumentException. No response is sent, and the outer finally
                            // still lowers the pending count.
                            throw new ArgumentException ( errorMessage , ex );
                        }
                    }
                    // If the parameter is not in the dictionary, and it's optional, then it most likely has a default value. Grab it here.
                    else if ( methodParam.IsOptional )
                    {
                        // DefaultValue holds the default declared on the method; for example, a
                        // parameter declared as int retries = 3 receives 3 when it is absent from
                        // the dictionary.
                        Logger.Info ( string.Format ( "Message Id: {1} - Parameter {0} is Optional, using default value of {2}" , methodParamName , messageId , methodParam.DefaultValue ) );
                        parameterValue = methodParam.DefaultValue;
                    }
                    else
                    {
                        // Here we encountered a parameter where the dictionary didn't contain the parameter's definition,
                        // and the parameter is non-optional. This indicates a severe mismatch between contracts on each point.
                        Logger.Warn ( string.Format ( "Message Id: {1} - Parameter {0} was not found in the dictionary and is not optional. There may be a mistmatch between the contracts on the remote endpoint. Setting this parameter to null." , methodParamName , messageId ) );
                    }

                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( string.Format ( "Message Id: {0} - Validating the parameter value." , messageId ) );
                    }

                    // Validate the parameter against class annotations.
                    if ( parameterValue != null && !methodParam.ParameterType.IsValueType )
                    {
                        // Only non-null reference-type values go through ClassValidator; value
                        // types and nulls are passed on unchecked.
                        var validationErrors = (String) null;
                        if ( !ClassValidator.TryValidate ( parameterValue , out validationErrors ) )
                        {
                            Logger.Warn (
                                string.Format (
                                    "Message Id: {0} - A parameter in the request from the caller failed validation. Throwing and stopping processing." , messageId ) );
                            ServiceFault veFault = new ServiceFault
                            {
                                Message = "This request is being rejected. Validation failed." ,
                                Type = FaultType.Argument
                            };
                            // The validation failure is reported as a FaultException<ServiceFault>
                            // with FaultType.Argument, so HandleServiceException serializes that
                            // fault as the response content.
                            Message failureResponse = m.CreateResponse ();
                            FaultException <ServiceFault> ve = new FaultException <ServiceFault> ( veFault );
                            HandleServiceException ( methodName , failureResponse , ve );

                            // We got an invalid request message. Send the response back to the requestor explaining the request is bad.
                            // Don't process upstream.
                            try
                            {
                                Logger.Info (
                                    string.Format (
                                        "Message Id: {0} - Sending the validation failure response back to the remote endpoint." , messageId ) );
                                responder.SendResponseAsync ( failureResponse ).Wait ();
                                Logger.Info (
                                    string.Format (
                                        "Message Id: {0}, Operation: {1} - Failure response sent. Completed executing service operation." , messageId , methodName ) );
                            }
                            catch ( Exception ex )
                            {
                                Logger.Warn ( string.Format ( "Message Id: {0} - Failed to send validation failure response to remote endpoint." , messageId ) , ex );
                            }

                            // return to ensure the method is not called after validation failure.
                            return;
                        }

                        if ( Logger.IsDebugEnabled )
                        {
                            Logger.Debug ( string.Format ( "Message Id: {0} - Validation passed." , messageId ) );
                        }
                    }
                    else if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( string.Format ( "Message Id: {0} - Skipping validation as this value is null or a value type." , messageId ) );
                    }

                    // Assigned only after validation. A rejected argument never reaches the
                    // method, because the return above leaves the whole method.
                    parameterValues [ i ] = parameterValue; 
                }

                // Get an empty response message to construct headers in.
                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( string.Format ( "Message Id: {0} - Creating response message." , messageId ) );
                }

                // A single response message is created up front. It is filled in by either the
                // void path or the return-value path, or by HandleServiceException on failure.
                Message response = m.CreateResponse ();

                // This operation has no return type.
                if ( methodInfo.ReturnType == typeof ( void ) )
                {
                    try
                    {
                        // Invoke the service operation.
                        if ( Logger.IsDebugEnabled )
                        {
                            Logger.Debug ( string.Format ( "Message Id: {1} - Service operation {0} has a void return type. Invoking the void method." , methodName , messageId ) );
                        }

                        // Populate the OperationContext with headers from the request and return.

                        OperationContext.BayonetOperationContext.Current = new BayonetOperationContext ();
                        // Each call gets a new BayonetOperationContext, assigned on this task's
                        // thread before Invoke. It carries the request headers to the service
                        // method, and its Response part is read back in the finally block below.
                        OperationContext.BayonetOperationContext.Current.Request.Headers = m.MessageHeaders.ToList ();

                        // AuthenticationHandler decides from the instance and the method. A
                        // refusal throws UnauthorizedException, which the catch turns into a fault
                        // of type Authentication.
                        if ( AuthenticationHandler.IsAuthorized ( serviceInstance , methodInfo ) )
                        {
                            methodInfo.Invoke ( serviceInstance, parameterValues );
                        }
                        else
                        {
                            Logger.Info ( string.Format ( "Message Id: {0} - Authentication and or authorization failed for this method call. The method was not invoked." , messageId ) );
                            throw new UnauthorizedException ();
                        }
                        
                    }
                    // We caught the exception from the service call. There is no return value from this operation,
                    // so we send a fault back to the requester indicating this.
                    catch ( Exception ex )
                    {
                        // Only the log line depends on this test, because the if has no braces;
                        // HandleServiceException below runs for every caught exception.
                        if( ! ( ex is BadRequestException ||
                            ex is UnauthorizedException ||
                            ex is ForbiddenException ||
                            ex is NotFoundException ||
                            ex is UnprocessableEntityException ||
                            ex is ConflictException ))
                        Logger.Info ( string.Format ( "Message Id: {1} - The service class threw an exception when attempting to Invoke the method {0}." , methodName, messageId ) , ex );
                        HandleServiceException ( methodName , response , ex );
                    }
                    finally
                    {
                        try
                        {
                            // Response headers set through the operation context are appended to
                            // those already on the response. When the response has no header
                            // array, they are not added.
                            if ( response.MessageHeaders != null )
                            {
                                var headers = response.MessageHeaders.ToList ();
                                headers.AddRange ( BayonetOperationContext.Current.Response.ToMessageHeaders () );
                                response.MessageHeaders = headers.ToArray ();
                            }
                        }
                        catch ( Exception ex )
                        {
                            Logger.Warn ( string.Format ( "Message Id: {0} - Error processing Bayonet response message headers: " , messageId ) , ex );
                        }
                    }

                    // Return the response message to the remote requestor.
                    try
                    {
                        Logger.Info (
                            string.Format (
                                 "Message Id: {0} - Sending the response back to the remote endpoint." , messageId ) );
                        // A failed send is only logged; the outer finally still lowers the pending
                        // count.
                        responder.SendResponseAsync ( response ).Wait ();
                        Logger.Info (
                            string.Format (
                                "Message Id: {0}, Operation: {1} - Response sent. Completed executing service operation." , messageId , methodName ) );
                    }
                    catch ( Exception ex )
                    {
                        Logger.Warn ( string.Format ( "Message Id: {0} - Failed to send response to remote endpoint." , messageId ) , ex );
                    }
                    // The void path ends here so that the return-value path below does not invoke
                    // the method a second time.
                    return;
                }

                // This operation has a return type, so get the return value from the service operation,
                // and set this value in the response message.
                try
                {
                    // Invoke the service operation.
                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( string.Format ( "Message Id: {1} - Invoking service operation {0}." , methodName , messageId ) );
                    }

                    // Populate the OperationContext with headers from the request and return.
                    OperationContext.BayonetOperationContext.Current = new BayonetOperationContext ();
                    OperationContext.BayonetOperationContext.Current.Request.Headers = m.MessageHeaders.ToList ();

                    object methodReturnValue;
                    if ( AuthenticationHandler.IsAuthorized ( serviceInstance , methodInfo ) )
                    {
                        // MethodBase.Invoke wraps any exception the service throws in
                        // TargetInvocationException, which is why HandleServiceException inspects
                        // InnerException.
                        methodReturnValue = methodInfo.Invoke ( serviceInstance , parameterValues );
                    }
                    else
                    {
                        Logger.Info ( string.Format ( "Message Id: {0} - Authentication and or authorization failed for this method call. The method was not invoked." , messageId ) );
                        throw new UnauthorizedException ();
                    }
                    
                    
                    
                    // The service operation returned a response value, so we serialize the value and
                    // add it to the response message.
                    if ( methodReturnValue != null )
                    {
                        // A non-null return value is serialized with the same serializer that read
                        // the arguments; a null return sends empty content.
                        if ( Logger.IsDebugEnabled )
                        {
                            Logger.Debug ( string.Format ( "Message Id: {0} - Serializing the result." , messageId ) );
                        }

                        var result = serializer.Serialize ( methodReturnValue );

                        if ( Logger.IsDebugEnabled )
                        {
                            Logger.Debug ( string.Format ( "Message Id: {1} - The serialized result of the service operation is: {0}" , result , messageId ) );
                        }

                        response.Content = result;
                    }
                    else
                    {
                        // The service operation returned no value. We don't need to perform serialization or any special logic here.
                        response.Content = null;
                    }
                }
                // We caught the exception from the service call. The fault is returned in the response message.
                catch ( Exception ex )
                {
                    // As in the void path, only the log line depends on the test, and every caught
                    // exception becomes fault content.
                    if ( !( ex is BadRequestException ||
                            ex is UnauthorizedException ||
                            ex is ForbiddenException ||
                            ex is NotFoundException ||
                            ex is UnprocessableEntityException ||
                            ex is ConflictException ) )
                        Logger.Info ( string.Format ( "Message Id: {1} - The service class threw an exception when attempting to Invoke the method {0}." , methodName , messageId ) , ex );
                    HandleServiceException ( methodName , response , ex );
                }
                finally
                {
                    try
                    {
                        // Headers are appended here just as in the void path. A failure is logged
                        // and does not stop the response from being sent.
                        if ( response.MessageHeaders != null )
                        {
                            var headers = response.MessageHeaders.ToList ();
                            headers.AddRange ( BayonetOperationContext.Current.Response.ToMessageHeaders () );
                            response.MessageHeaders = headers.ToArray ();
                        }
                    }
                    catch ( Exception ex )
                    {
                        Logger.Warn ( string.Format ( "Message Id: {0} - Error processing Bayonet response message headers: " , messageId ) , ex );
                    }
                }

                try
                {
                    Logger.Info ( 
                        string.Format ( "Message Id: {0} --> Response Message Id: {1}" , messageId , response.Id ) );
                    Logger.Info ( 
                        string.Format ( 
                            "Message Id: {0} - Sending the response back to the remote endpoint." , messageId ) );
                    responder.SendResponseAsync ( response ).Wait ();
                    Logger.Info ( 
                        string.Format (
                            "Message Id: {0}, Operation: {1} - Response sent. Completed executing service operation." , messageId , methodName ) );
                }
                catch ( Exception ex )
                {
                    Logger.Warn ( string.Format ( "Message Id: {0} - Failed to send response to remote endpoint." , messageId ) , ex );
                }
            }
            finally
            {
                // This finally pairs with the increment in ce_MessageReceived, so Close can wait
                // until every call has ended, whether it replied, returned early or threw.
                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( string.Format ( "Message Id: {0} - Decrement the pending response counter." , messageId ) );
                }

                // If we get a response back from the remote endpoint, we mark this message as being processed and remove it from the tracking queue.
                DecrementPendingResponseCount ();
            }
        }

        /// <summary>
        /// Shared by service calls and health requests. The content is expected to be a serialized
        /// string-to-string dictionary, and the serializer's exception on malformed content
        /// propagates to the caller.
        /// </summary>
        private static Dictionary<string , string> ExtractParamsDictionary ( Message m , DefaultSerializer ds )
        {
            var body = m.Content;
            return ds.Deserialize<Dictionary<string , string>>(body);
        }

        /// <summary>
        /// Refreshes the timestamp that the monitor compares with its idle cutoff. TryUpdate
        /// succeeds only while the stored value still equals the one just read. If another call
        /// changed it in between, this update is skipped and that call's equally recent time stays.
        /// A responder with no entry, for example one whose entry the monitor dropped, gets a new
        /// entry.
        /// </summary>
        private void RecordRequestActivity ( ResponderEndpoint responder )
        {
            // Log the last activity on this tunnel.
            DateTime tmpDt;
            var dateTimeNow = DateTime.UtcNow;
            if ( _responderActivity.TryGetValue ( responder , out tmpDt ) )
            {
                _responderActivity.TryUpdate ( responder , dateTimeNow , tmpDt );
            }
            else
            {
                // If we failed to get a date time, then no activity has been registered yet for this responder. Add it now.
                _responderActivity.TryAdd ( responder , dateTimeNow );
            }
        }

        /// <summary>
        /// Turns a non-null exception into fault content on a response. IsFault is set first, then
        /// the first matching case wins. A FaultException&lt;ServiceFault&gt; has its Detail
        /// serialized, and one wrapped as the InnerException, as MethodBase.Invoke does, is
        /// unwrapped the same way. Any other exception becomes a new ServiceFault whose type is
        /// chosen from the exception or its inner exception. A serialization failure leaves the
        /// response as a fault with null content, and a null exception throws
        /// InvalidOperationException.
        /// </summary>
        private static void HandleServiceException ( string methodName , Message response , Exception ex )
        {
            if ( ex == null )
            {
                Logger.Warn ( "No exception was handed to HandleServiceException. This is " );
                throw new InvalidOperationException ( "No exception was provided to HandleServiceException. This is either a bug in Bayonet or an invalid use of HandleServiceException." );
            }

            if ( Logger.IsDebugEnabled )
            {
                Logger.Debug ( "Entering HandleServiceException." );
            }

            DefaultSerializer serializer = new DefaultSerializer ();

            if ( Logger.IsDebugEnabled )
            {
                Logger.Debug ( "Setting IsFault=true." );
            }

            response.IsFault = true;

            if ( Logger.IsDebugEnabled )
            {
                Logger.Debug ( string.Format ( "Looking for an exception of type {0}." , typeof ( FaultException<ServiceFault> ).Name ));
            }

            // The service host was able to send a fault back to the applicationruntime
            if ( ex is FaultException <ServiceFault> )
            {
                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( string.Format ( "Found exception of type {0}." , typeof ( FaultException<ServiceFault> ).Name ) );
                }

                try
                {
                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( "Serializing the ServiceFault." );
                    }

                    // The is check above already guarantees the cast, so the null-conditional
                    // never takes effect here.
                    var content = serializer.Serialize ( ( ex as FaultException <ServiceFault> )?.Detail );

                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( "Serialization succeeded." );
                    }

                    response.Content = content;
                }
                catch ( Exception )
                {
                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( "Serialization failed. Setting message content to null and returning." );
                    }

                    response.Content = null;
                }

                // Returning here skips the closing debug log line that the other branches fall
                // through to.
                return;
            }
            // The service host was able to send a fault back to the applicationruntime
            else if ( ex.InnerException != null &&
                      ex.InnerException is FaultException <ServiceFault> )
            {
                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( string.Format ( "Found exception of type {0}." , typeof ( FaultException<ServiceFault> ).Name ) );
                }

                try
                {
                    // Reached, for example, when a service method throws
                    // FaultException<ServiceFault> and Invoke wraps it in
                    // TargetInvocationException; the service's own Detail then reaches the
                    // requestor.
                    FaultException <ServiceFault> serviceFault = (FaultException <ServiceFault>) ex.InnerException;
                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( "Serializing the ServiceFault." );
                    }

                    var content = serializer.Serialize ( serviceFault.Detail );

                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( "Serialization succeeded." );
                    }

                    response.Content = content;
                }
                catch ( Exception )
                {
                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( "Serialization failed. Setting message content to null and returning." );
                    }

                    response.Content = null;
                }
            }
            else
            {
                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( "Unable to find an inner exception of a type FaultException<ServiceFault>. Will attempt to create a service fault from the exception and send it across the wire." );
                }

                // Determine the fault type.
                var veFaultType = FaultType.Unknown;
                // Each mapped type is tested on the exception and on its inner exception, in the
                // order BadRequest, Conflict, UnprocessableEntity, Unauthorized, Forbidden,
                // NotFound; anything else stays FaultType.Unknown. For example, a
                // NotFoundException thrown by the service arrives wrapped by Invoke, is found as
                // the inner exception and gives FaultType.NotFound.
                if ( ex is BadRequestException || ex.InnerException is BadRequestException )
                {
                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( "Is BadRequestException" );
                    }
                    veFaultType = FaultType.Argument;
                }
                else if ( ex is ConflictException || ex.InnerException is ConflictException )
                {
                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( "Is ConflictException" );
                    }
                    veFaultType = FaultType.Conflict;
                }
                else if ( ex is UnprocessableEntityException || ex.InnerException is UnprocessableEntityException )
                {
                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( "Is UnprocessableEntityException" );
                    }
                    veFaultType = FaultType.UnprocessableEntity;
                }
                else if ( ex is UnauthorizedException || ex.InnerException is UnauthorizedException )
                {
                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( "Is UnauthorizedException" );
                    }
                    veFaultType = FaultType.Authentication;
                }
                else if ( ex is ForbiddenException || ex.InnerException is ForbiddenException )
                {
                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( "Is ForbiddenException" );
                    }
                    veFaultType = FaultType.Access;
                }
                else if ( ex is NotFoundException || ex.InnerException is NotFoundException )
                {
                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( "Is NotFoundException" );
                    }
                    veFaultType = FaultType.NotFound;
                }

                ServiceFault faultBody;
                // For a TargetInvocationException, the message comes from the inner exception. The
                // requestor then sees the service's own text, such as "order missing", instead of
                // the reflection wrapper's generic message.
                if ( ex is TargetInvocationException && ex.InnerException != null )
                {
                    faultBody = new ServiceFault
                    {
                        Message = ex.InnerException.Message ,
                        Type = veFaultType
                    };
                }
                else
                {
                    faultBody = new ServiceFault
                    {
                        Message = ex.Message ,
                        Type = veFaultType
                    };
                }

                try
                {
                    // A serialization failure leaves IsFault true with null content, so the
                    // requestor still sees a fault.
                    response.Content = serializer.Serialize ( faultBody );
                }
                catch ( Exception )
                {
                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( "Serialization failed. Setting message content to null and returning." );
                    }

                    response.Content = null;
                }
            }

            if ( Logger.IsDebugEnabled )
            {
                Logger.Debug ( "Leaving HandleServiceException." );
            }
        }

        #region Balancing

        /// <summary>
        /// Gets the next instance of the service being hosted.
        /// </summary>
        /// <returns></returns>
        private TServiceType GetServiceInstance ()
        {
            // Returns default(TServiceType), which is null for a reference type, when the balancer
            // holds no items; ce_MessageReceived answers that case with a fault. Otherwise Next
            // picks an item from the round-robin balancer.
            if ( this._balancer.Items == null || this._balancer.Items.Count == 0 )
            {
                return default ( TServiceType );
            }

            if ( Logger.IsDebugEnabled )
            {
                Logger.Debug ( string.Format ( "Get the next service instance from the service balancer. Instance mode type is: {0}" , this.InstanceMode ) );
            }

            var item = this._balancer.Next();

            if ( Logger.IsDebugEnabled )
            {
                Logger.Debug ( string.Format ( "Returning the next balancer instance. Object hash: {0}" , item.GetHashCode () ) );
            }

            return item;
        }

        private void InitializeServiceInstances ()
        {
            Logger.Info ( "Initializing service instances." );
            // Create service instances here based on instancing mode.
            if ( this.InstanceMode == InstanceMode.Single )
            {
                // Only one thread at a time can hold the upgradeable read lock. This thread can
                // therefore check _serviceInstanceCount and then take the write lock inside
                // AddServiceInstance without releasing it, and two concurrent Open calls cannot
                // both create an instance.
                try
                {
                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( "Waiting on _balancerItemsLock." );
                    }

                    this._balancerItemsLock.EnterUpgradeableReadLock ();

                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( "Obtained _balancerItemsLock." );
                    }
                    if ( this._serviceInstanceCount == 0 )
                    {
                        if ( Logger.IsDebugEnabled )
                        {
                            Logger.Debug ( string.Format ( "Creating an instance of service type: {0}" , typeof ( TServiceType ).AssemblyQualifiedName ) );
                        }

                        // Create an instance of the service.
                        TServiceType serviceInstance = Activator.CreateInstance<TServiceType> ();

                        // Activator.CreateInstance<TServiceType> needs a public parameterless
                        // constructor. Any exception from it leaves InitializeServiceInstances and
                        // Open after the finally block releases the lock.
                        if ( Logger.IsDebugEnabled )
                        {
                            Logger.Debug ( "Adding this new instance to our internal list of service instances." );
                        }

                        // Add it to the balancer.
                        this.AddServiceInstance ( serviceInstance );
                    }
                }
                finally
                {
                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( "Releasing _balancerItemsLock." );
                    }

                    this._balancerItemsLock.ExitUpgradeableReadLock ();
                }
            }
            else
            {
                throw new NotImplementedException ( 
                    "This ServiceHost only supports InstanceMode.Single." );
            }
            Logger.Info ( "Completed service instance initialization." );
        }

        /// <summary>
        /// Adds a service instance to the service host.
        /// </summary>
        /// <param name="serviceInstance"></param>
        private void AddServiceInstance ( TServiceType serviceInstance )
        {
            // Registers the instance's StatusGuid with HealthMonitor when it implements
            // IStatusProvider, then adds the instance to the balancer and raises the count under
            // the write lock. When called from InitializeServiceInstances, the upgradeable read
            // lock is already held, which lets this thread take the write lock.
            if ( Logger.IsDebugEnabled )
            {
                Logger.Debug ( "Adding a service instance to the list of service instances." );
            }

            if ( serviceInstance == null )
            {
                Logger.Fatal (
                            "The argument to AddServiceInstance, serviceInstance, is null. This is an invalid argument. There is likely a bug in ServiceHost." );
                throw new ArgumentNullException (
                                       "serviceInstance is null. This is an invalid argument. There is likely a bug in ServiceHost." );
            }

            try
            {
                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( "Completing status guid check." );
                }

                var statusGuidIsCorrect = serviceInstance is IStatusProvider;

                if ( statusGuidIsCorrect )
                {
                    Logger.Info ( "Service is status provider. Will register StatusGuid." );
                    
                    // Registration happens before the instance joins the balancer, so the guid is
                    // known to HealthMonitor by the time a health request can reach the instance.
                    HealthMonitor.RegisterStatusGuid ( ((IStatusProvider)serviceInstance).StatusGuid);
                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( "StatusGuid registration complete." );
                    }
                }
                else
                {
                    Logger.Info ( "Hosted service is not a status provider. It does not implement IStatusProvider. Thus Bayonet will not propogate status requests to this service. If you have external non-Bayonet dependencies which you want your hosted service to check during status requests, implement the IStatusProvider interface." );
                }

                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( "Status guid check complete." );
                }

                Logger.Info ( "Waiting on _balancerItemsLock." );
                this._balancerItemsLock.EnterWriteLock ();
                Logger.Info ( "Obtained _balancerItemsLock. Adding service instance." );
                this._balancer.Items.Add ( serviceInstance );
                // The count changes under the same write lock as the list, so the zero check in
                // InitializeServiceInstances sees the two in step.
                this._serviceInstanceCount++;
            }
            finally
            {
                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( "Releasing _balancerItemsLock." );
                }

                this._balancerItemsLock.ExitWriteLock ();
            }

            if ( Logger.IsDebugEnabled )
            {
                Logger.Debug ( "Add completed." );
            }
        }

        /// <summary>
        /// Remove a service instance to the service host.
        /// </summary>
        /// <param name="serviceInstance"></param>
        private void RemoveServiceInstance ( TServiceType serviceInstance )
        {
            // Counterpart of AddServiceInstance. It removes the instance and lowers the count
            // under the write lock, so the read in GetHealthStatus never sees a change half done.
            if ( Logger.IsDebugEnabled )
            {
                Logger.Debug ( "Removing a service instance from the list of service instances." );
            }

            if ( serviceInstance == null )
            {
                Logger.Fatal ( 
                    "The argument to RemoveServiceInstance, serviceInstance, is null. This is an invalid argument. There is likely a bug in ServiceHost." );
                throw new ArgumentNullException ( 
                                       "serviceInstance is null. This is an invalid argument. There is likely a bug in ServiceHost." );
            }


            try
            {
                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( "Waiting on _balancerItemsLock." );
                }

                this._balancerItemsLock.EnterWriteLock ();

                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( "Obtained _balancerItemsLock. Attempting remove." );
                }

                this._balancer.Items.Remove ( serviceInstance );
                this._serviceInstanceCount--;
            }
            finally
            {
                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( "Releasing _balancerItemsLock." );
                }

                this._balancerItemsLock.ExitWriteLock ();
            }

            if ( Logger.IsDebugEnabled )
            {
                Logger.Debug ( "Remove completed." );
            }
        }
        #endregion

        #region Pending Responses

        /// <summary>
        /// Interlocked keeps the count exact while many message tasks raise and lower it at once.
        /// Close reads it to decide when all replies are done.
        /// </summary>
        private void IncrementPendingResponseCount ()
        {
            if ( Logger.IsDebugEnabled )
            {
                Logger.Debug ( "Updating pending response count." );
            }

            Interlocked.Increment ( ref this._pendingResponses );

            if ( Logger.IsDebugEnabled )
            {
                Logger.Debug ( "Updated pending response count." );
            }
        }

        /// <summary>
        /// Called once per service call, from the finally block of ExecuteServiceOperation or of
        /// the no-instance branch in ce_MessageReceived.
        /// </summary>
        private void DecrementPendingResponseCount ()
        {
            if ( Logger.IsDebugEnabled )
            {
                Logger.Debug ( "Updating pending response count." );
            }

            Interlocked.Decrement ( ref this._pendingResponses );

            if ( Logger.IsDebugEnabled )
            {
                Logger.Debug ( "Updated pending response count." );
            }
        }

        #endregion Pending Responses

        #region Client Connectivity

        /// <summary>
        /// LaunchResponder attaches this handler only to ResponderEndpoint objects, which is why
        /// sender is cast without a check.
        /// </summary>
        private void ce_ProxyConnected ( object sender , ConnectionEventEventArgs args )
        {
            var objectId = sender.GetHashCode ();
            Logger.Info ( string.Format ( "Responder: {0} - Requestor connected. Address: {1} Port: {2}" , objectId , ( (ResponderEndpoint) sender ).RemoteAddress, ( (ResponderEndpoint) sender ).RemotePort ) );

            this.IncrementRequestorCount ();
        }

        /// <summary>
        /// Mirrors ce_ProxyConnected. ShutdownResponder and the failed-launch cleanup detach both
        /// handlers.
        /// </summary>
        private void ce_ProxyDisconnected ( object sender , ConnectionEventEventArgs args )
        {
            var objectId = sender.GetHashCode ();
            Logger.Info ( string.Format ( "Responder: {0} - Requestor disconnected. Address: {1} Port: {2}" , objectId , ( (ResponderEndpoint) sender ).RemoteAddress , ( (ResponderEndpoint) sender ).RemotePort ) );

            this.DecrementRequestorCount ();
        }

        /// <summary>
        /// Called from the ProxyConnected handler; the disconnect handler reverses it.
        /// </summary>
        private void IncrementRequestorCount ()
        {
            if ( Logger.IsDebugEnabled )
            {
                Logger.Debug ( "Updating requestor count." );
            }

            this._requestorCount++;

            if ( Logger.IsDebugEnabled )
            {
                Logger.Debug ( "Updated requestor count." );
            }
        }

        private void DecrementRequestorCount ()
        {
            if ( Logger.IsDebugEnabled )
            {
                Logger.Debug ( "Updating requestor count." );
            }

            this._requestorCount--;

            if ( Logger.IsDebugEnabled )
            {
                Logger.Debug ( "Updated requestor count." );
            }
        }
        #endregion Client Connectivity

        /// <summary>
        /// Tears down the host and all resources it controls.
        /// </summary>
        public void Close ()
        {
            // Shutdown order matters. The metadata host is closed, then the host token is
            // cancelled, which wakes the monitor and aborts connect and shutdown waits that use
            // the token. The monitor thread is then joined, so no replacements are launched once
            // responder shutdown begins, and the activity table is cleared. Each responder's
            // shutdown is handed an event that is set only once the pending-response count reaches
            // zero, and Close blocks until every shutdown task completes. Open must have run
            // first, because the monitor thread it creates is joined here.
            Logger.Info ( string.Format ( "Service {0}: Shutting down." , this.ServiceFriendlyName ) );

            #region Close WCF Metadata Host if Open

            try
            {
                if ( wcfMetadataHost != null )
                {
                    if ( wcfMetadataHost.State == CommunicationState.Opened ||
                         wcfMetadataHost.State == CommunicationState.Faulted )
                    {
                        wcfMetadataHost.Close ();
                    }
                }
            }
            catch ( Exception ex )
            {
                Logger.Warn ( string.Format ( "Service {0}: There was an error when attempting to close the WCF metadata host." , this.ServiceFriendlyName ) , ex );
            }

            #endregion Close WCF Metadata Host if Open

            // Cancel all tasks.
            this._serviceHostCancelToken.Cancel ();

            // Wait for the responder activity monitor to exit.
            this._responderActivityMonitor.Join();

            // Clear the activity table.
            this._responderActivity.Clear ();

            // Create an event for waiting on our shutdown completion.
            var waitToCompleteShutdown = new ManualResetEventSlim ();

            // Start a task here to wait for response routines to complete before closing responders. Will call Set() when done waiting.
            Task.Run ( () =>
            {
                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( "Shutting down::Waiting for pending responses to be sent." );
                }

                // Polls every 100 ms; with no calls in flight, the event is set at once.
                while ( this._pendingResponses > 0 )
                {
                    Task.Delay ( 100 ).Wait ();
                }

                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( "Shutting down::Pending responses processed." );
                }

                waitToCompleteShutdown.Set ();
            } );

            // Shutdown all responders asynchronously.
            Task.Run ( () =>
            {
                Logger.Info ( "Shutting down::Shutting down responders." );
                var shutdownTasks = new List<Task> ();
                // Enumerates the responders present at this moment. Each one's shutdown receives
                // the event that the task above sets once no replies are pending.
                foreach ( var responder in this._responders )
                {
                    if ( Logger.IsDebugEnabled )
                    {
                        Logger.Debug ( string.Format ( "Shutting down::Starting shutdown responder for requestor: {0}:{1}" , responder.RemoteAddress , responder.RemotePort ) );
                    }

                    shutdownTasks.Add ( responder.ShutdownAsync ( waitToCompleteShutdown ) );
                }

                // Mark us as shutting down.
                this._shuttingDown = true;

                // The flag set above is raised after the shutdown calls start, so messages
                // arriving from then on are dropped by ce_MessageReceived.
                if ( Logger.IsDebugEnabled )
                {
                    Logger.Debug ( "Shutting down::Waiting for all responders to shutdown." );
                }

                // Wait for all tasks to complete.
                Task.WaitAll ( shutdownTasks.ToArray () );

                Logger.Info ( "Shutting down::Completed responder shutdown." );
            } ).Wait ();

            Logger.Info ( string.Format ( "Service {0}: Shutdown completed." , this.ServiceFriendlyName ) );
        }

        #region Dispose Implementation

        /// <summary>
        /// Releases the token source and the lock only once, even when called repeatedly or from
        /// several threads, and sets both fields to null. Call Close first, because Close and the
        /// running tasks rely on the token source and lock released here.
        /// </summary>
        public void Dispose ()
        {
            lock (_disposing)
            {
                if ( !this._disposed )
                {
                    _disposed = true;

                    if ( _serviceHostCancelToken != null )
                    {
                        try
                        {
                            _serviceHostCancelToken.Dispose ();
                        }
                        catch ( Exception ) { }
                    }

                    if ( _balancerItemsLock != null )
                    {
                        try
                        {
                            _balancerItemsLock.Dispose ();
                        }
                        catch ( Exception ) { }
                    }

                    _serviceHostCancelToken = null;
                    _balancerItemsLock = null;
                }
            }
        }
        /// <summary>
        /// Version string from the constructor, stored exactly as given.
        /// </summary>
        private string _serviceVersion;

        #endregion Dispose Implementation

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Read and set only inside the _disposing lock in Dispose; it becomes true once the
        /// release steps have started.
        /// </summary>
        private bool _disposed; 
        #endregion Private Methods
    }
}
