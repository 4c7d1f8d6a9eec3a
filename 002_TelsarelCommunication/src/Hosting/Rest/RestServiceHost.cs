/*
 * Hosts a REST service over WCF (Windows Communication Foundation) for the contract type
 * TServiceContract, backed either by a proxy that forwards calls to a requestor endpoint or by a
 * fresh instance of a concrete service class. The constructor only records settings and Open does
 * the real work. Open starts a RequestorEndpoint, builds a gzip-capable web endpoint carrying the
 * CORS, method-override, format and compression behaviors, and wraps it in a ServiceHost. It then
 * adds a second host serving a health status service under the same base path, and opens both.
 * Close closes every host recorded by Open and then shuts down the requestor endpoint.
 */
using Telsarel.Communication.Endpoints;
using Telsarel.Communication.Hosting.Monitoring;
using Telsarel.Communication.Hosting.Rest.Cors;
using Telsarel.Communication.Hosting.Rest.GzipCompression;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Web;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Telsarel.Communication.Hosting.Rest
{
    /// <summary>
    /// The RestServiceHost represents a host for an entire instance of a Telsarel REST web service.
    /// </summary>
    /// <typeparam name="TServiceContract">This is the type that represents the service contract for the service.</typeparam>
    /// <remarks>
    /// This class's primary usage is to represent a service that 
    /// is hosted within the same process as the contract implementor.  
    /// In addition to the RestServiceHost, there are hosting types that 
    /// are "process-less"; for example, a Service Fabric hosted model, that 
    /// still provide the same functionality as the ServiceHost but accommodate 
    /// other hosting/deployment patterns.
    /// </remarks>
    public class RestServiceHost<TServiceContract> : RestServiceHost
    {
        /// <summary>
        /// This string is prepended to the service name and becomes the name the requestor will use to 
        /// register itself with the discovery services host (in the case of Service Fabric, the service's URL).
        /// </summary>
        public const string REQUESTOR_NAME_PREFIX = "Requestor:";

        /// <summary>
        /// Static, so each closed generic form of this class holds its own logger field.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A flag to ensure the host only gets opened once.
        /// </summary>
        private bool _opened = false;

        /// <summary>
        /// The Friendly name of the messaging service.
        /// </summary>
        public readonly string FriendlyName;

        /// <summary>
        /// A list to track the message types that our requestor can handle.
        /// 
        /// We will pass this list to the RequestorEndpoint for use in creating 
        /// routers.  At this time there is no method for updating the message 
        /// types handled without restarting the service.
        /// </summary>
        private readonly List<string> _messageTypesHandled;

        /// <summary>
        /// This is the address upon which the service is listening.
        /// </summary>
        public readonly string ListeningAddress;

        /// <summary>
        /// This is the port upon which the service is listening.
        /// </summary>
        public readonly string ListeningPort;

        /// <summary>
        /// Filled by Open: the main service host first, then the health host if it was built
        /// without error. Close walks this list in that order.
        /// </summary>
        private List<ServiceHost> _hosts = new List<ServiceHost>();

        /// <summary>
        /// This is a locking object to ensure synchronized starts.
        /// </summary>
        private object _openLock = new object();


        /// <summary>
        /// Host name with an optional path and no scheme, for example svc.example.com/squirrel,
        /// which ExtractHostAndPath splits apart. It is the external address used for both the
        /// service and health URIs.
        /// </summary>
        public readonly string BaseAddress;
        /// <summary>
        /// Port placed in both the service URI and the health URI.
        /// </summary>
        public readonly int BaseAddressPort;
        /// <summary>
        /// Selects the https scheme for both URIs and transport security in GenerateEndpoint.
        /// </summary>
        public readonly bool Https;

        /// <summary>
        /// This is the requestor endpoint for the service.
        /// </summary>
        private RequestorEndpoint _re;

        /// <summary>
        /// The external base address and port are where WCF listens, while the internal listening
        /// address and port are handed only to the RequestorEndpoint. Nothing is opened here, so
        /// settings can be checked before Open is called.
        /// </summary>
        public RestServiceHost(string externalBaseAddress, int externalPort, List<string> messageTypesHandled = null,
            string internalListeningAddress = "127.0.0.1", string internalListeningPort = "9999", string serviceFriendlyName = null,
            bool useHttps = false)
        {
            Logger.Info("Starting a new Bayonet REST ServiceHost");
            // Rejects abstract classes, which Activator could not instantiate in Open. Interfaces
            // pass because they are served by a generated proxy instead.
            if (!typeof(TServiceContract).IsInterface && typeof(TServiceContract).IsAbstract)
            {
                Logger.Fatal($"The provided service type, {typeof(TServiceContract).Name} is not supported by the RestServiceHost. The service type must be either an interface or a concrete class.");
                throw new NotSupportedException("The type TServiceContract is not an interface nor a concrete class. The type must be concrete or an interface.");
            }

            // With no list given, the requestor handles a single message type named after the
            // contract, for example IOrders for a contract of that name.
            this._messageTypesHandled = messageTypesHandled ?? new List<string>() { typeof(TServiceContract).Name };

            // The friendly name also forms the requestor name in Open, so contract IOrders gives
            // "IOrders Service" and a requestor name of "Requestor:IOrders Service".
            if (serviceFriendlyName == null)
            {
                FriendlyName = typeof(TServiceContract).Name + " Service";
            }
            else
            {
                FriendlyName = serviceFriendlyName;
            }

            ListeningAddress = internalListeningAddress;
            ListeningPort = internalListeningPort;

            BaseAddress = externalBaseAddress;
            BaseAddressPort = externalPort;
            Https = useHttps;

            Logger.Info("Completed the RestServiceHost constructor.");
        }

        /// <summary>
        /// This method starts the service host.
        /// </summary>
        public void Open()
        {
            // The finally block below pairs this trace with an exit trace even when Open throws.
            TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, (int)TraceEvents.GeneralMessage, "Enter::Open");

            try
            {
                // The lock together with the _opened flag makes concurrent or repeated calls do
                // nothing once a call has finished successfully.
                lock (_openLock)
                {
                    if (!_opened)
                    {
                        ServiceHost svcHost = null;
                        ServiceHost hostHostSvc = null;

                        // Used only to tag log lines, and hash codes are not guaranteed to be
                        // unique across instances.
                        int HostId = this.GetHashCode();

                        Logger.Info($"RestHost Id: {HostId} - Opening the RestServiceHost");

                        Logger.Info($"RestHost Id: {HostId} - Starting the requestor endpoint.");
                        // The requestor endpoint must exist before the proxy is built further
                        // down, because ServiceProxyFactory is constructed with it.
                        _re = new RequestorEndpoint(ListeningAddress, ListeningPort, this._messageTypesHandled,
                            REQUESTOR_NAME_PREFIX + FriendlyName, 256);

                        _re.Listen(100);

                        Logger.Info($"RestHost Id: {HostId} - Requestor is listening...");

                        if (Logger.IsDebugEnabled)
                            Logger.Debug($"RestHost Id: {HostId} - Building the URI for the WCF Host.");

                        // The host part becomes the URI host and the path part the URI path. A
                        // base address with no slash yields a null path, which is replaced by an
                        // empty string.
                        var hostAndPath = ExtractHostAndPath(BaseAddress);
                        var uriBuilder = new UriBuilder();
                        uriBuilder.Host = hostAndPath.Item1;
                        uriBuilder.Path = hostAndPath.Item2 ?? String.Empty;
                        uriBuilder.Scheme = (Https ? Uri.UriSchemeHttps : Uri.UriSchemeHttp);
                        uriBuilder.Port = BaseAddressPort;

                        Logger.Info($"RestHost Id: {HostId} - HTTPS: {Https}, Host: {BaseAddress}, Port: {BaseAddressPort}");

                        // The request size limit comes from Settings, while the health endpoint
                        // below uses the class constant instead.
                        var endpoint = this.GenerateEndpoint<TServiceContract>(uriBuilder.Uri, Settings.MaxIncomingHttpRequestSize);

                        if (Logger.IsDebugEnabled)
                            Logger.Debug($"RestHost Id: {HostId} - Adding custom behaviors to the WCF Endpoint.");

                        TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, (int)TraceEvents.GeneralMessage, $"Adding WebHttpByteResponseBehavior to endpoint.EndpointBehaviors");
                        // These behaviors are attached to the endpoint before any ServiceHost
                        // exists, so they are part of the endpoint when AddServiceEndpoint
                        // registers it.
                        endpoint.EndpointBehaviors.Add(new WebHttpByteResponseBehavior());

                        //Turn on HTTP Method Overrides
                        TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, (int)TraceEvents.GeneralMessage, $"Adding HttpMethodOverrideBehavior to endpoint.Behaviors");
                        endpoint.Behaviors.Add(new HttpMethodOverrideBehavior());

                        //Turn on CORS
                        TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, (int)TraceEvents.GeneralMessage, $"Adding CorsMethodOverrideBehavior to endpoint.Behaviors");
                        endpoint.Behaviors.Add(new CorsMethodOverrideBehavior());

                        //Turn on CORS for GETs
                        TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, (int)TraceEvents.GeneralMessage, $"Adding CorsMessageInspector to endpoint.Behaviors");
                        endpoint.Behaviors.Add(new CorsMessageInspector());

                        TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, (int)TraceEvents.GeneralMessage, $"Adding MessageFormatInspector to endpoint.Behaviors");
                        endpoint.Behaviors.Add(new MessageFormatInspector());

                        TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, (int)TraceEvents.GeneralMessage, $"Adding GZipMessageInspector to endpoint.Behaviors");
                        endpoint.Behaviors.Add(new GZipMessageInspector());

                        if (Logger.IsDebugEnabled)
                            Logger.Debug($"RestHost Id: {HostId} - Checking whether the service type is an interface.");

                        // An interface contract has no implementation here, so a proxy built over
                        // the requestor endpoint supplies it. A concrete class is instantiated
                        // directly instead.
                        if (typeof(TServiceContract).IsInterface)
                        {
                            if (Logger.IsDebugEnabled)
                                Logger.Debug($"RestHost Id: {HostId} - The service type is an interface. Creating a Bayonet service proxy.");

                            TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, (int)TraceEvents.GeneralMessage, "Creating virtual service instance via Bayonet's dynamic code generation.");
                            var sf = new ServiceProxyFactory(this._re, "1.0.0");
                            // The resulting object is passed to ServiceHost as its single service
                            // instance.
                            var svc = sf.CreateProxy<TServiceContract>(true, true);

                            if (Logger.IsDebugEnabled)
                                Logger.Debug($"RestHost Id: {HostId} - Creating a new WCF ServiceHost with the Bayonet service proxy.");

                            TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, (int)TraceEvents.GeneralMessage, "Creating WCF ServiceHost instance and populating with service instance");
                            svcHost = new ServiceHost(svc, uriBuilder.Uri);
                        }
                        else
                        {
                            if (Logger.IsDebugEnabled)
                                Logger.Debug($"RestHost Id: {HostId} - The service type is concrete. Using reflection to create a new instance.");

                            TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, (int)TraceEvents.GeneralMessage, $"The service type is concrete. Using reflection to create a new instance.");
                            // Requires the concrete type to have a public parameterless
                            // constructor, otherwise this call throws and Open fails before any
                            // host is recorded.
                            var newService = Activator.CreateInstance(typeof(TServiceContract));

                            if (Logger.IsDebugEnabled)
                                Logger.Debug($"RestHost Id: {HostId} - Creating a new WCF ServiceHost with the new instance of the service type.");

                            TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, (int)TraceEvents.GeneralMessage, $"Creating WCF ServiceHost instance and populating with service instance");
                            svcHost = new ServiceHost(newService, uriBuilder.Uri);
                        }

                        // Read only so the concurrency mode in effect can be logged.
                        ServiceBehaviorAttribute behavior = svcHost.Description.Behaviors.Find<ServiceBehaviorAttribute>();
                        TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, (int)TraceEvents.GeneralMessage, $"Service ConcurrencyMode (i.e. behavior.ConcurrencyMode) is: {behavior.ConcurrencyMode.ToString()}");
                        Logger.Info($"RestHost Id: {HostId} - ConcurrencyMode: {behavior.ConcurrencyMode.ToString()}");

                        if (Logger.IsDebugEnabled)
                            Logger.Debug($"RestHost Id: {HostId} - Registering the WCF Endpoint with the WCF Host.");
                        // Registers the same endpoint object whose Contract.Operations are changed
                        // below, so the CORS operation behaviors still reach the registered
                        // endpoint.
                        svcHost.AddServiceEndpoint(endpoint);

                        if (Logger.IsDebugEnabled)
                            Logger.Debug($"RestHost Id: {HostId} - Setting the WCF Service debugBehavior to turn on/off the service home page.");
                        // The WCF help page for both http and https follows the ExposeMetadata
                        // setting, and the same is done for the health host.
                        var debugBehavior = svcHost.Description.Behaviors.Find<ServiceDebugBehavior>();
                        debugBehavior.HttpsHelpPageEnabled = Settings.ExposeMetadata;
                        debugBehavior.HttpHelpPageEnabled = Settings.ExposeMetadata;

                        //Turn on CORS
                        TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, (int)TraceEvents.GeneralMessage, $"Adding CORS support to every service operation");
                        // Each operation of the contract gets a CorsOperationBehavior, matching
                        // the trace text about adding OPTIONS support per operation.
                        foreach (var operation in endpoint.Contract.Operations)
                        {
                            TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Verbose, (int)TraceEvents.GeneralMessage, $"Injecting CORS OPTIONS support for Service Operation: {operation.Name}");
                            operation.Behaviors.Add(new CorsOperationBehavior());
                        }

                        if (Settings.ExposeMetadata)
                        {
                            if (Logger.IsDebugEnabled)
                                Logger.Debug($"RestHost Id: {HostId} - ExposeMetadata is turned on. Turning on the service home page.");
                        }
                        else
                        {
                            if (Logger.IsDebugEnabled)
                                Logger.Debug($"RestHost Id: {HostId} - ExposeMetadata is turned off. Turning off the service home page.");
                        }

                        // Recorded before the health host is attempted, so the main host is closed
                        // by Close even if the health setup fails.
                        this._hosts.Add(svcHost);

                        // Failures while building the health host are logged and ignored, so the
                        // main service still opens without it.
                        try
                        {
                            Logger.Info($"Setting up the health status endpoint.");

                            // Create a second WCF service to report health
                            UriBuilder hostUriBuilder = new UriBuilder();
                            hostUriBuilder.Host = hostAndPath.Item1;

                            if (Logger.IsDebugEnabled)
                                Logger.Debug($"Building relative path for health status endpoint.");
                            // The health service lives at the base path joined with "/health", on
                            // the same host, port and scheme as the main service.
                            var relativePath = UriHelpers.MergeRelativeUrlPaths(hostAndPath.Item2, "/health");
                            hostUriBuilder.Path = relativePath;

                            if (Logger.IsDebugEnabled)
                                Logger.Debug($"Finished building relative path: Path: {relativePath}");

                            hostUriBuilder.Scheme = Https ? Uri.UriSchemeHttps : Uri.UriSchemeHttp;
                            hostUriBuilder.Port = BaseAddressPort;

                            var hostStatusUrl = hostUriBuilder.ToString();
                            Logger.Info($"Complete status path: {hostStatusUrl}");

                            // Uses the class default request size rather than
                            // Settings.MaxIncomingHttpRequestSize, and adds a plain
                            // WebHttpBehavior in place of the custom response behavior.
                            var hostEndpoint = GenerateEndpoint<HealthStatusService>(hostUriBuilder.Uri, DEFAULT_MAX_INCOMING_HTTP_REQUEST_SIZE_BYTES);
                            hostEndpoint.EndpointBehaviors.Add(new WebHttpBehavior());
                            hostEndpoint.Behaviors.Add(new GZipMessageInspector());

                            hostHostSvc = new ServiceHost(new HealthStatusService(), hostUriBuilder.Uri);
                            hostHostSvc.AddServiceEndpoint(hostEndpoint);

                            var hostDebugBehavior = hostHostSvc.Description.Behaviors.Find<ServiceDebugBehavior>();
                            hostDebugBehavior.HttpsHelpPageEnabled = Settings.ExposeMetadata;
                            hostDebugBehavior.HttpHelpPageEnabled = Settings.ExposeMetadata;

                            Logger.Info("Finished setting up status endpoint.");
                            // Added only after every step above succeeded, so a partly built
                            // health host is never opened or closed.
                            this._hosts.Add(hostHostSvc);
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn("There was an error while configuring the status service. Will continue.", ex);
                        }

                        if (Logger.IsDebugEnabled)
                            Logger.Debug($"RestHost Id: {HostId} - Injecting Bayonet's custom service behavior into all hosts in the _hosts list.");
                        // Applied to every recorded host before any of them opens, because WCF
                        // reads the service description when a host opens.
                        foreach (var host in this._hosts)
                        {
                            host.Description.Behaviors.Add(new CustomHeadersServiceBehavior());
                        }
                        if (Logger.IsDebugEnabled)
                            Logger.Debug($"RestHost Id: {HostId} - Bayonet's custom service behavior injected in all hosts in the _hosts list.");

                        if (Logger.IsDebugEnabled)
                            Logger.Debug($"RestHost Id: {HostId} - Opening each WCF host in the _hosts list.");
                        // An exception here leaves Open without setting _opened, so a later call
                        // would run the whole setup again.
                        svcHost.Open();

                        try
                        {
                            // hostHostSvc can be non-null while its setup failed partway, and any
                            // exception from opening it is logged without stopping Open.
                            if (hostHostSvc != null)
                            {
                                if (Logger.IsDebugEnabled)
                                    Logger.Debug($"Attempting to Open the status host.");
                                hostHostSvc.Open();
                                if (Logger.IsDebugEnabled)
                                    Logger.Debug($"Status service host opened successfully.");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn("There was an error while attempting to start the status service.", ex);
                        }

                        if (Logger.IsDebugEnabled)
                            Logger.Debug($"RestHost Id: {HostId} - Each WCF host in the _hosts list is opened.");

                        // Set only after the main host has opened, which is what turns later calls
                        // to Open into no-ops.
                        _opened = true;
                    }
                }
            }
            finally
            {
                TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, (int)TraceEvents.GeneralMessage, "Exiting::Open");
            }
        }

        /// <summary>
        /// Builds a web HTTP binding, then copies its binding elements into a CustomBinding with
        /// the message encoder wrapped for gzip. The result is a standalone endpoint for contract
        /// TContract at the given URI.
        /// </summary>
        private ServiceEndpoint GenerateEndpoint<TContract>(Uri uri, long maxIncomingHttpRequestSize = 262144L)
        {
            int HostId = this.GetHashCode();

            var wb = new WebHttpBinding();

            if (this.Https)
            {
                if (Logger.IsDebugEnabled)
                    Logger.Debug($"RestHost Id: {HostId} - Configuring HTTPS.");
                // Transport security with no client credential type turns on TLS for https without
                // asking callers to authenticate.
                wb.Security.Mode = WebHttpSecurityMode.Transport;
                wb.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
            }

            wb.MaxReceivedMessageSize = maxIncomingHttpRequestSize;
            // The buffer pool is four times the message limit, so the default 262144 bytes gives a
            // pool of 1048576 bytes.
            wb.MaxBufferPoolSize = wb.MaxReceivedMessageSize * 4;

            Logger.Info($"RestHost Id: {HostId} - Injecting custom binding element for gzip compression");

            // The elements come from the configured binding, so the security and size settings
            // above carry over into the custom binding.
            var originalBindingElements = wb.CreateBindingElements();
            var gzipEnabledBindingElements = new BindingElementCollection();

            foreach (BindingElement bindingElement in originalBindingElements)
            {
                // Only the web message encoder is replaced, wrapped by the gzip encoder. Every
                // other element keeps its place in the original order.
                if (bindingElement is WebMessageEncodingBindingElement)
                {
                    gzipEnabledBindingElements.Add(new GZipMessageEncodingBindingElement((WebMessageEncodingBindingElement)bindingElement));
                }
                else
                {
                    gzipEnabledBindingElements.Add(bindingElement);
                }
            }

            var experimentalBinding = new CustomBinding(gzipEnabledBindingElements);

            if (Logger.IsDebugEnabled)
                Logger.Debug($"RestHost Id: {HostId} - Building the WCF Endpoint.");
            var endpoint = new ServiceEndpoint(ContractDescription.GetContract(typeof(TContract)), experimentalBinding,
                new EndpointAddress(uri));
            return endpoint;
        }

        /// <summary>
        /// This method separates a base address (like svc.example.com/squirrel) into the host (svc.example.com) and the 
        /// path (/squirrel).
        /// </summary>
        /// <param name="baseAddress"></param>
        /// <returns></returns>
        private Tuple<string, string> ExtractHostAndPath(string baseAddress)
        {
            // A null, empty or whitespace-only address is rejected before any parsing.
            if (String.IsNullOrWhiteSpace(baseAddress))
            {
                throw new ArgumentException("Base address is null or whitespace.", "baseAddress");
            }

            // Splits at the first slash, so "svc.example.com/squirrel" gives host
            // "svc.example.com" and path "/squirrel", and the path keeps its leading slash. An
            // address that starts with a scheme would split inside the scheme, which is why the
            // base address is expected without one.
            int firstSlashPos = baseAddress.IndexOf('/');

            if (firstSlashPos == -1)
            {
                // No slash means the whole value is the host and the path is null.
                return new Tuple<string, string>(baseAddress, null);
            }

            string host = baseAddress.Substring(0, firstSlashPos);
            string path = baseAddress.Substring(firstSlashPos);

            return new Tuple<string, string>(host, path);
        }

        /// <summary>
        /// Closes all of the endpoints for the Servicehost
        /// </summary>
        public void Close()
        {
            // The finally block pairs this trace with an exit trace even when a host fails to
            // close.
            TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, (int)TraceEvents.GeneralMessage, "Enter::Close");
            try
            {
                int HostId = this.GetHashCode();

                Logger.Info($"RestHost Id: {HostId} - Closing RestHost.");

                if (Logger.IsDebugEnabled)
                    Logger.Debug($"RestHost Id: {HostId} - Closing each WCF ServiceHost in the _hosts list.");
                // Only hosts recorded by Open are closed, so this loop does nothing if Open never
                // ran.
                foreach (var host in _hosts)
                {
                    host.Close();
                }
                if (Logger.IsDebugEnabled)
                    Logger.Debug($"RestHost Id: {HostId} - All WCF ServiceHost instance in the _hosts list are closed.");

                //Whichever the RequestorEndpoint implementation might throw an exception on shutdown.
                //There is nothing we need to do about it since we always want to shut it down.
                try
                {
                    if (Logger.IsDebugEnabled)
                        Logger.Debug($"RestHost Id: {HostId} - Closing RequestorEndpoint.");
                    // Blocks until the asynchronous shutdown completes. If Open was never called,
                    // _re is null, and the resulting exception is caught and logged like any other
                    // shutdown failure.
                    _re.ShutdownAsync().Wait();
                    if (Logger.IsDebugEnabled)
                        Logger.Debug($"RestHost Id: {HostId} - RequestorEndpoint closed.");
                }
                catch (Exception ex)
                {
                    // Logged at Info rather than as a warning, because the shutdown is always
                    // carried out and a failure needs no further action.
                    Logger.Info($"RestHost Id: {HostId} - RequestorEndpoint shutdown failed.", ex);
                }

                Logger.Info($"RestHost Id: {HostId} - RestHost shutdown.");
            }
            finally
            {
                TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, (int)TraceEvents.GeneralMessage, "Exiting::Close");
            }
        }
    }
}
