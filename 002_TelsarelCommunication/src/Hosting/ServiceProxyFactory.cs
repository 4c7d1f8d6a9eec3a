/*
 * Generates, at run time, classes that implement a service interface by sending each call as a
 * serialized request message over a requestor endpoint. CreateProxy emits one type per interface
 * into a shared dynamic module under one static lock and keeps its TypeBuilder. It then fills each
 * new instance's public fields by name: endpoint, status Guid, sync root and two transport flags.
 * Emitted methods pack their arguments into name/value tuples and call SendProxyRequest or
 * SendProxyRequestVoid, which use an optional result cache, send through SendProxyRequestImpl and
 * turn fault replies into exceptions. GetProxyHealthStatus reads those fields back to broadcast
 * and cache health checks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.SymbolStore;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.ServiceModel;
using System.ServiceModel.Web;
using Telsarel.Communication.Endpoints;
using Telsarel.Communication.Hosting.Caching;
using Telsarel.Communication.Hosting.Monitoring;
using Telsarel.Communication.Messaging;
using Telsarel.Communication.Messaging.Serializers;
using Telsarel.Libraries;
using Telsarel.Libraries.Caching;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Monitoring;
using Telsarel.Libraries.Reflection;
using Telsarel.Libraries.Validation;
using LogManager = Telsarel.Libraries.Logging.LogManager;

namespace Telsarel.Communication.Hosting
{
    // ReSharper disable ExceptionNotDocumented
    // ReSharper disable ExceptionNotDocumentedOptional
    public class ServiceProxyFactory
    {
        /// <summary>
        /// Named after this class, found through the declaring type of the running static
        /// initializer; one logger serves every factory instance.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Results of methods named cacheable in the settings (see CacheableMethod).
        /// </summary>
        private static readonly MethodCache Cache = new MethodCache();

        /// <summary>
        /// Full display name parsed into _asmName, which gives the dynamic assembly holding every
        /// generated proxy type its identity; changing it changes the identity of all generated
        /// types.
        /// </summary>
        public const string RESPONDER_REFERENCE_ASSEMBLY_NAME =
            "Telsarel.Communication.DynamicProxies.Proxies, Version=1.0.0.0, Culture=en-US, PublicKeyToken=null";

        /// <summary>
        /// Endpoint copied into the endpoint field of every proxy this factory instance creates,
        /// including proxies whose type was first built by another factory.
        /// </summary>
        private Telsarel.Communication.Endpoints.RequestorEndpoint _requestorEndpoint;
        /// <summary>
        /// Written as a string constant into the IL of each method this instance emits, not stored
        /// on the proxy; a type reused from typeBuilders keeps the version of the factory that
        /// built it.
        /// </summary>
        private string _version;


        /// <summary>
        /// Lazily creates the one dynamic assembly shared by all factories; RunAndSave lets the
        /// emitted types run in this process and also be saved to disk.
        /// </summary>
        private static AssemblyBuilder AssemblyBuilder
        {
            get
            {
                // Same static lock as ModuleBuilder and CreateProxy; Monitor locks are reentrant,
                // so ModuleBuilder can reach this getter while already holding _sync.
                lock (_sync)
                {
                    if (_assemblyBuilder == null)
                    {

                        var ab = AppDomain.CurrentDomain.DefineDynamicAssembly(
                            _asmName, AssemblyBuilderAccess.RunAndSave);

                        // Marks the assembly debuggable with JIT optimizations disabled, so the
                        // emitted proxy methods keep the sequence points written by
                        // BuildDynamicMethod and can be stepped through in a debugger.
                        var daCustom =
                            new CustomAttributeBuilder(typeof(System.Diagnostics.DebuggableAttribute).GetConstructor(
                                new[]
                                {
                                    typeof(System.Diagnostics.DebuggableAttribute.DebuggingModes)
                                }),
                                new object[]
                                {
                                    System.Diagnostics.DebuggableAttribute.DebuggingModes.Default |
                                    System.Diagnostics.DebuggableAttribute.DebuggingModes
                                        .DisableOptimizations
                                });
                        ab.SetCustomAttribute(daCustom);

                        // Published to the static field only after the attribute is set, so later
                        // callers always get the configured builder.
                        _assemblyBuilder = ab;
                    }

                    return _assemblyBuilder;
                }
            }
        }


        /// <summary>
        /// Lazily defines the single module inside AssemblyBuilder; the file name applies if the
        /// assembly is saved, and the true argument turns on symbol info, without which
        /// DefineDocument and MarkSequencePoint could not be used on this module.
        /// </summary>
        private static ModuleBuilder ModuleBuilder
        {
            get
            {
                lock (_sync)
                {
                    if (_moduleBuilder == null)
                    {

                        _moduleBuilder = AssemblyBuilder.DefineDynamicModule(_asmName.Name,
                            "Telsarel.Communication.DynamicProxies.Dynamic.dll", true);
                    }

                    return _moduleBuilder;
                }
            }
        }



        /// <summary>
        /// End column given to every sequence point, so each emitted statement spans columns 1 to
        /// 100 of its line in the symbol document.
        /// </summary>
        private int lineWidth = 100;
        /// <summary>
        /// Running line counter for sequence points; it belongs to the factory instance and is
        /// never reset, so line numbers keep rising across every method and type this instance
        /// emits.
        /// </summary>
        private int lineNumber;
        /// <summary>
        /// Both builders are static and shared by every factory instance; they are only read
        /// through the locked properties above.
        /// </summary>
        private static AssemblyBuilder _assemblyBuilder;
        private static ModuleBuilder _moduleBuilder;

        /// <summary>
        /// Only stores the endpoint and version; nothing is emitted until CreateProxy is called.
        /// </summary>
        public ServiceProxyFactory(Telsarel.Communication.Endpoints.RequestorEndpoint requestor, string contractVersion = "1.0.0")
        {
            _requestorEndpoint = requestor;
            _version = contractVersion;
        }


        /// <summary>
        /// Produces a health status for one proxy instance. It reads the proxy's endpoint and
        /// status Guid from the public fields CreateProxy set, returns a status cached under that
        /// Guid if there is one, and otherwise broadcasts a health request to the responders behind
        /// the endpoint. The parsed replies are merged, stamped with this proxy's identity and
        /// measured latency, cached and returned. visitedNodes travels inside the request body.
        /// </summary>
        internal static ServiceStatus GetProxyHealthStatus(Type serviceInterface, List<Guid> visitedNodes, object proxyInstance)
        {
            Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin");
            if (serviceInterface == null) throw new ArgumentNullException(nameof(serviceInterface));
            if (proxyInstance == null) throw new ArgumentNullException(nameof(proxyInstance));

            var noConnectionsFound = false;

            var serviceTypeName = serviceInterface.Name;
            var hashCode = proxyInstance.GetHashCode();

            // Any failure below, including errors from the blocking broadcast, is logged and
            // rethrown unchanged to the caller.
            try
            {
                ServiceStatus status = new ServiceStatus();

                Logger.Info(
                    $"Checking status for proxy. Type: {serviceTypeName}, Proxy hash code: {hashCode}");

                var proxyType = proxyInstance.GetType();

                if (Logger.IsDebugEnabled)
                    Logger.Debug("Extracting the request endpoint for this proxy.");

                // Reads the field by the name in ENDPOINT_FIELD_NAME, so that constant must match
                // the field CreateProxy defines on the generated type.
                var requestEndpoint =
                    proxyType.GetValue<IRequestorEndpoint>(proxyInstance, ENDPOINT_FIELD_NAME);

                if (Logger.IsDebugEnabled)
                    Logger.Debug("Extraction successful.");

                if (Logger.IsDebugEnabled)
                    Logger.Debug("Extracting the status guid for this proxy.");

                // Same for the per-instance Guid set in CreateProxy; it is the key of the health
                // status cache.
                var statusGuid =
                    proxyType.GetValue<Guid>(proxyInstance, INSTANCE_GUID_FIELD_NAME);

                Logger.Info($"Extracted the unique status guid for this proxy. Status Guid: {statusGuid}");

                // Get a copy of the ServiceStatus from cache, null if we're getting a new one.
                ServiceStatus cachedStatus;
                // A hit returns the cached status and skips the broadcast entirely.
                bool cachedResultsFound =
                    HealthMonitor.TryGetFromCache(statusGuid, out cachedStatus);

                if (!cachedResultsFound)
                {
                    Logger.Info("No cached status was found. Will generate status.");

                    var message = new Message();
                    Logger.Info($"Sending health status request. Message Id: {message.Id}");
                    // Two plain headers mark the message as a hosting health request; MessageType
                    // carries the interface's short Name, not its namespace-qualified name.
                    message.AddHeader("BAYONET_HOSTING_V1_0");
                    message.AddHeader("HEALTH_STATUS_REQUEST");
                    message.MessageType = serviceInterface.Name;

                    var defaultSerializer = new DefaultSerializer();
                    // The body is a dictionary with a single entry keyed "visitedNodes" through
                    // nameof, so renaming the parameter changes the key the receiving side gets;
                    // the list is serialized once on its own and again inside the outer
                    // dictionary.
                    var strVisitedNodes = Serialize(new Dictionary<string, string>
                                                    {
                                                        {nameof(visitedNodes), Serialize(visitedNodes)}
                                                    });
                    message.Content = strVisitedNodes;

                    Logger.Info("Broadcasting status message to all connected responders and waiting for result.");
                    // The stopwatch covers only the broadcast, so elapsed is the round trip seen
                    // here in milliseconds, e.g. 250 when the broadcast takes a quarter second.
                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    // Blocks the calling thread on the task; failures from the send surface as an
                    // AggregateException, which the outer catch logs and rethrows.
                    var responses = requestEndpoint.SendBroadcastRequestAsync(message).Result;
                    double elapsed = sw.ElapsedMilliseconds;
                    Logger.Info("Received all results as a result of the status request broadcast.");
                    if (responses != null)
                    {
                        var receivedStatus = new List<ServiceStatus>();

                        // Each reply is parsed on its own so one bad or empty reply does not stop
                        // the rest; null replies are skipped without a log entry.
                        foreach (var response in responses)
                        {
                            if (response != null)
                            {
                                try
                                {
                                    if (response.Content != null)
                                    {
                                        var serviceStatus =
                                            defaultSerializer.Deserialize<ServiceStatus>(response
                                                .Content);

                                        if (Logger.IsDebugEnabled)
                                            Logger.Debug($"ServiceStatus: {LogFormatter.ToLog(serviceStatus)}");

                                        receivedStatus.Add(serviceStatus);
                                    }
                                    else
                                    {
                                        Logger.Info("One of the status received is null.");
                                    }

                                }
                                catch (Exception e)
                                {
                                    // swallow so we can continue if there's another receivedStatus
                                    // All failure cases will be handled below.
                                    Logger.Warn(
                                        "A response was received that could not be deserialized into a ServiceStatus.",
                                        e);
                                }
                            }
                        } // end foreach

                        if (receivedStatus.Count > 0)
                        {
                            Logger.Info("One or more status messages returned successfully. Will merge the results.");
                            // Several replies are combined into one status under the Functional
                            // strategy, and that merged status is then relabelled as this proxy's
                            // own.
                            status = ServiceStatus.MergeSiblings(MergeStrategy.Functional, receivedStatus.ToArray());
                            if (Logger.IsDebugEnabled)
                                Logger.Debug("Merge completed successfully.");

                            if (Logger.IsDebugEnabled)
                                Logger.Debug($"After merge. ServiceStatus: {LogFormatter.ToLog(status)}");

                            status.ComponentTypeName = serviceInterface.Name;
                            status.ComponentHashCode = proxyInstance.GetHashCode();
                            // Setting the Guid here makes the cached entry findable by the
                            // TryGetFromCache lookup above on the next call.
                            status.StatusGuid = statusGuid;

                            if (Logger.IsDebugEnabled)
                                Logger.Debug("Overriding latency values with our measured values.");

                            // Tell the caller how long it took us to get a response.
                            status.OverrideLatencies(elapsed, elapsed, elapsed, elapsed);
                        }
                        else
                        {
                            // No received status could be successfully parsed.
                            // ReSharper disable once RedundantAssignment
                            if (Logger.IsDebugEnabled)
                                Logger.Debug(
                                    "No received status messages could be parsed. Setting flag to indicate there seem to be no valid connections.");

                            // The flag drives the shared not-functional branch below, used both
                            // when replies arrived but none parsed and when the broadcast returned
                            // null.
                            noConnectionsFound = true;
                        }
                    }
                    else
                    {
                        // No responses were received.
                        // ReSharper disable once RedundantAssignment
                        if (Logger.IsDebugEnabled)
                            Logger.Debug("No responses were received. Setting flag to indicate there are no connections.");

                        noConnectionsFound = true;
                    }
                    // end if/else responses != null

                    if (noConnectionsFound)
                    // There were either no returned responses or those returned responses
                    // didn't contain enough information to determine anything.
                    {
                        // Replaces whatever status was built so far, using the same Guid, hash
                        // code and interface as a successful status, so it caches under the same
                        // key.
                        Logger.Info(
                            "No connections were found. Creating a status to indicate this proxy is not functional.");

                        // We didn't receive any responses. So send
                        // a status indicating that we can't connect and thus are not functional.
                        status = ServiceStatus.CreateNotFunctionalStatus(statusGuid,
                            proxyInstance.GetHashCode(), serviceInterface);

                        // Only the round trip latency is reported.
                        status.OverrideLatencies(elapsed, null, null, null);
                    }

                    // Add our new status to the cache.
                    if (Logger.IsDebugEnabled)
                        Logger.Debug("Adding status to cache.");

                    // Not-functional results are cached as well, so later calls for this Guid get
                    // them from the cache instead of broadcasting again while the entry is held.
                    HealthMonitor.TryAddToCache(status);

                    // At this point we're done. Return our result to the caller.
                    return status;
                } // if there were no cached results.
                // Return our cached result
                Logger.Info("Found and returning a cached status.");
                return cachedStatus;
            }
            catch (Exception e)
            {
                // Logged at Info level before rethrowing; the bare throw keeps the original
                // exception and stack trace.
                Logger.Info(
                    $"There was an error retrieving status for this proxy. Type: {serviceTypeName}, Proxy hash: {hashCode}",
                    e);
                throw;
            }
            finally
            {
                Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
            }
        }

        /// <summary>
        /// Names of the public fields every generated proxy type defines; CreateProxy defines and
        /// sets them and GetProxyHealthStatus reads them by name, so each name must stay identical
        /// across those uses.
        /// </summary>
        public const string ENDPOINT_FIELD_NAME = "_endpoint";


        public const string INSTANCE_GUID_FIELD_NAME = "_instanceGuid";


        public const string SYNC_ROOT_FIELD_NAME = "_syncRoot";


        /// <summary>
        /// Flag field that sends the emitted methods' calls down the WCF REST path of
        /// SendProxyRequestImpl.
        /// </summary>
        public const string IS_WCF_REST_FIELD_NAME = "_isWcfRest";


        /// <summary>
        /// Flag field for adding the authentication token header; it has no effect on requests
        /// whose REST flag is set.
        /// </summary>
        public const string IS_USING_SHIF4_AUTHENTICATION_FIELD_NAME = "_usingShift4Authentication";


        /// <summary>
        /// Static initializers run in textual order, but this field is only read by the lazy
        /// AssemblyBuilder and ModuleBuilder getters, so it is already set when first used.
        /// </summary>
        private static AssemblyName _asmName =
            new AssemblyName(RESPONDER_REFERENCE_ASSEMBLY_NAME);


        /// <summary>
        /// Maps each interface to the TypeBuilder of its generated proxy, so a type is emitted once
        /// per interface for the whole process, whichever factory built it; guarded by _sync.
        /// </summary>
        private static Dictionary<Type, TypeBuilder> typeBuilders = new Dictionary<Type, TypeBuilder>();
        /// <summary>
        /// Single lock for the lazy builders, the typeBuilders map and all type emission.
        /// </summary>
        private static object _sync = new object();

        /// <summary>
        /// Returns a new proxy implementing interface T. The first call for T emits the type; later
        /// calls reuse the stored TypeBuilder. Either way a fresh instance gets this factory's
        /// endpoint, a new status Guid registered with HealthMonitor, its own sync root and the two
        /// flags, and is then registered as a proxy. The flags are set per instance, but the
        /// ServiceBehavior attribute is only applied when the type is built, so it follows the
        /// HostingWithWcfRest value of that building call.
        /// </summary>
        public T CreateProxy<T>(bool HostingWithWcfRest = false, bool UsingShift4Auth = true)
        {
            HostingGlobals.HostingInUse = true; //no locking needed (benign race condition)
            lock (_sync)
            {
                // Fast path: the stored builder's CreateType hands back the runtime type already
                // baked on the first build.
                if (typeBuilders.ContainsKey(typeof(T)))
                {
                    var type = typeBuilders[typeof(T)].CreateType();

                    // The generated type defines no constructor of its own, so only the default
                    // one exists and all fields are filled after construction by reflection.
                    var obj = (T)Activator.CreateInstance(type);

                    type.SetValue(obj, ENDPOINT_FIELD_NAME, _requestorEndpoint);

                    // Set value for unique instance guid. This allows
                    // us to have different, unique status for each instance
                    // of a proxy and thus determine relevant status.
                    var uniqueInstanceGuid = Guid.NewGuid();
                    type.SetValue(obj, INSTANCE_GUID_FIELD_NAME, uniqueInstanceGuid);

                    // Register with the health monitor all of the guids that we might
                    // need status for in the future.
                    HealthMonitor.RegisterStatusGuid(uniqueInstanceGuid);

                    // Each instance gets its own lock object; nothing in this class locks on it.
                    type.SetValue(obj, SYNC_ROOT_FIELD_NAME, new object());

                    type.SetValue(obj, IS_WCF_REST_FIELD_NAME, HostingWithWcfRest);

                    type.SetValue(obj, IS_USING_SHIF4_AUTHENTICATION_FIELD_NAME, UsingShift4Auth);


                    RegisterProxyWithHealthMonitor(obj);

                    return obj;
                }
            }

            lock (_sync)
            {
                var serviceType = typeof(T);
                // Checked only on this build path; a class or struct T fails before anything is
                // defined in the module.
                if (!serviceType.IsInterface) throw new ArgumentException("serviceType must be an interface.");

                // The Guid suffix keeps every generated type name unique in the shared module,
                // e.g. "IOrdersClientProxy_" followed by a new Guid.
                var typeName = serviceType.Name + "ClientProxy_" + Guid.NewGuid();
                // One symbol document per generated type, named after the type; the sequence
                // points of all its methods refer to it.
                ISymbolDocumentWriter doc = ModuleBuilder.DefineDocument(typeName + ".cs", Guid.Empty, Guid.Empty, Guid.Empty);

                TypeBuilder tb = ModuleBuilder.DefineType(typeName);

                // Marks the type as a single WCF service instance that serves concurrent calls;
                // each missing member of ServiceBehaviorAttribute aborts the build with
                // InvalidOperationException before the attribute is set.
                if (HostingWithWcfRest)
                {
                    var serviceBehaviorConstructorInfo = typeof(ServiceBehaviorAttribute)
                        .GetConstructor(Type.EmptyTypes);

                    if (serviceBehaviorConstructorInfo == null)
                    {
                        Logger.Fatal(
                            $"The caller is attempting to expose an interface contract over WCF REST; however, the loaded WCF ServiceBehaviorAttribute type has more than one constructor. The default constructor will be used.");

                        throw new InvalidOperationException(
                            $"The caller is attempting to expose an interface contract over WCF REST; however, the loaded WCF ServiceBehaviorAttribute type has more than one constructor. The default constructor will be used.");
                    }

                    var instanceContextModeProp = typeof(ServiceBehaviorAttribute).GetProperty("InstanceContextMode");
                    var instanceContextMode = InstanceContextMode.Single;

                    if (instanceContextModeProp == null)
                    {
                        Logger.Warn(
                            $"The caller is attempting to expose an interface contract over WCF REST; however, the loaded WCF ServiceBehaviorAttribute type does not have the InstanceContextMode property. WCF will likely be unable to host this endpoint.");

                        throw new InvalidOperationException(
                            $"The caller is attempting to expose an interface contract over WCF REST; however, the loaded WCF ServiceBehaviorAttribute type does not have the InstanceContextMode property. WCF will likely be unable to host this endpoint.");
                    }

                    var concurrencyModeProp = typeof(ServiceBehaviorAttribute).GetProperty("ConcurrencyMode");
                    var concurrencyMode = ConcurrencyMode.Multiple;

                    if (concurrencyModeProp == null)
                    {
                        Logger.Warn(
                            $"The caller is attempting to expose an interface contract over WCF REST; however, the loaded WCF ServiceBehaviorAttribute type does not have the ConcurrencyMode property. WCF will likely be unable to host this endpoint.");

                        throw new InvalidOperationException(
                            $"The caller is attempting to expose an interface contract over WCF REST; however, the loaded WCF ServiceBehaviorAttribute type does not have the ConcurrencyMode property. WCF will likely be unable to host this endpoint.");
                    }

                    // No constructor arguments; the two named properties are set to Single and
                    // Multiple.
                    var serviceBehaviorAttribCustomBuilder =
                        new CustomAttributeBuilder(serviceBehaviorConstructorInfo,
                            new object[] { },
                            new PropertyInfo[] { instanceContextModeProp, concurrencyModeProp },
                            new object[] { instanceContextMode, concurrencyMode });

                    tb.SetCustomAttribute(serviceBehaviorAttribCustomBuilder);

                }


                // Fields are public so CreateProxy and GetProxyHealthStatus can set and read them
                // by name; the returned FieldInfo objects are what the emitted IL loads.
                var activeEndpointField =
                       tb.DefineField(ENDPOINT_FIELD_NAME, typeof(
                           IRequestorEndpoint), FieldAttributes.Public);


                tb.DefineField(INSTANCE_GUID_FIELD_NAME, typeof(Guid), FieldAttributes.Public);


                tb.DefineField(SYNC_ROOT_FIELD_NAME, typeof(object), FieldAttributes.Public);


                var isWcfRest =
                       tb.DefineField(IS_WCF_REST_FIELD_NAME, typeof(
                           bool), FieldAttributes.Public);

                var usingShift4Authentication =
                       tb.DefineField(IS_USING_SHIF4_AUTHENTICATION_FIELD_NAME, typeof(
                           bool), FieldAttributes.Public);

                tb.AddInterfaceImplementation(serviceType);


                // Returns the methods declared on T itself; methods of interfaces T extends are
                // not included.
                foreach (var method in serviceType.GetMethods())
                {
                    var paramTypes = method.GetParameters().Select(p => p.ParameterType).ToArray();

                    // Dropping Abstract lets the method have a body while keeping Public, Virtual
                    // and NewSlot, which an interface implementation needs.
                    var methodToImplement = tb.DefineMethod(method.Name,
                        method.Attributes & ~MethodAttributes.Abstract,
                        method.ReturnType,
                        paramTypes);

                    // Generic methods get fresh parameters named T0, T1 and so on with the
                    // interface's attributes and constraints, e.g. <TKey, TValue> becomes <T0,
                    // T1>; at most one non-interface constraint is copied as the base type.
                    if (method.ContainsGenericParameters)
                    {
                        var genericArgs = method.GetGenericArguments();
                        var genericArgNames = new string[genericArgs.Length];

                        for (var i = 0; i < genericArgs.Length; i++)
                        {
                            genericArgNames[i] = "T" + i;
                        }

                        var genericTypes = methodToImplement.DefineGenericParameters(genericArgNames);

                        for (var i = 0; i < genericArgs.Length; i++)
                        {
                            var attributes = genericArgs[i].GenericParameterAttributes;
                            genericTypes[i].SetGenericParameterAttributes(attributes);

                            var constraints = genericArgs[i].GetGenericParameterConstraints();

                            var baseClassConstraint = constraints.Where(c => !c.IsInterface).FirstOrDefault();
                            if (baseClassConstraint != null)
                            {
                                genericTypes[i].SetBaseTypeConstraint(baseClassConstraint);
                            }

                            var interfaceConstraints = constraints.Where(c => c.IsInterface);
                            if (interfaceConstraints != null && interfaceConstraints.Count() > 0)
                            {
                                genericTypes[i].SetInterfaceConstraints(interfaceConstraints.ToArray());
                            }
                        }
                    }

                    // Emits the body that forwards the call to SendProxyRequest or
                    // SendProxyRequestVoid.
                    BuildDynamicMethod<T>(doc, methodToImplement.GetILGenerator(), method, activeEndpointField,
                            isWcfRest, usingShift4Authentication);

                    // Ties the new method to the interface slot explicitly, so matching does not
                    // rely on name and signature alone.
                    tb.DefineMethodOverride(methodToImplement, method);
                }


                // Bakes the type; after this the TypeBuilder takes no new members, and later
                // CreateProxy calls only ask it for the baked type.
                var type = tb.CreateType();


                var obj = (T)Activator.CreateInstance(type);


                // Remember the type builder for later proxies of this interface.
                typeBuilders[typeof(T)] = tb;


                // Set value for the endpoint field on our new object.
                type.SetValue(obj, ENDPOINT_FIELD_NAME, _requestorEndpoint);

                // Set a unique guid for this instance of this proxy.
                var uniqueInstanceGuid = Guid.NewGuid();
                type.SetValue(obj, INSTANCE_GUID_FIELD_NAME, uniqueInstanceGuid);

                // Register the status guid for this instance so that
                // we know to return results for it in the future.
                HealthMonitor.RegisterStatusGuid(uniqueInstanceGuid);

                // Give the object a new sync root field.
                type.SetValue(obj, SYNC_ROOT_FIELD_NAME, new object());

                type.SetValue(obj, IS_WCF_REST_FIELD_NAME, HostingWithWcfRest);

                type.SetValue(obj, IS_USING_SHIF4_AUTHENTICATION_FIELD_NAME, UsingShift4Auth);

                // Registration errors are logged and ignored in RegisterProxyWithHealthMonitor, so
                // they never stop the proxy from being returned.
                RegisterProxyWithHealthMonitor(obj);

                return obj;
            }
        }

        /// <summary>
        /// Wraps HealthMonitor.TryRegisterProxy so a failing registration only logs a warning; a
        /// false return logs nothing more.
        /// </summary>
        private static void RegisterProxyWithHealthMonitor<T>(T serviceProxyInstance)
        {
            try
            {
                Logger.Info("Attempting to register new proxy with the HealthMonitor.");
                if (HealthMonitor.TryRegisterProxy(serviceProxyInstance)) Logger.Info("Successfully registered proxy with the health monitor.");
            }
            catch (Exception e)
            {
                Logger.Warn("Unable to register the proxy with the HealthMonitor. Will continue.", e);
            }
        }

        /// <summary>
        /// Writes the IL body of one proxy method. It pushes, in the exact order of the helper's
        /// parameters, the endpoint field, the two flag fields, typeof(TService), the method name
        /// and _version, then builds an array with one (name, value) tuple per argument. It calls
        /// SendProxyRequestVoid or SendProxyRequest closed over the return type and returns
        /// whatever that helper returns. Each step gets a sequence point on the next line number of
        /// the symbol document.
        /// </summary>
        void BuildDynamicMethod<TService>(ISymbolDocumentWriter sourceFile,
            ILGenerator il,
            MethodInfo mi,
            FieldInfo activeEndpointField,
            FieldInfo isWcfRest,
            FieldInfo usingShift4Authentication)
        {
            // Named locals give the debugger readable names for the interface type and the
            // argument array.
            var serviceTypeLocal = il.DeclareLocal(typeof(Type));
            lineNumber++;
            serviceTypeLocal.SetLocalSymInfo("serviceType");

            var parametersDictionaryLocal = il.DeclareLocal(typeof(Tuple<string, object>[]));
            lineNumber++;
            parametersDictionaryLocal.SetLocalSymInfo("paramsArray");

            lineNumber++;
            il.MarkSequencePoint(sourceFile, lineNumber, 1, lineNumber, lineWidth);
            // Ldtoken plus GetTypeFromHandle is the IL form of typeof(TService).
            il.Emit(OpCodes.Ldtoken, typeof(TService));
            il.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
            il.Emit(OpCodes.Stloc, serviceTypeLocal);


            lineNumber++;
            il.MarkSequencePoint(sourceFile, lineNumber, 1, lineNumber, lineWidth);
            // The stack order from here down to the array must match the parameter order of
            // SendProxyRequest and SendProxyRequestVoid; reordering either side breaks the call.
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, activeEndpointField);

            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, isWcfRest);

            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, usingShift4Authentication);

            il.Emit(OpCodes.Ldloc, serviceTypeLocal);


            il.Emit(OpCodes.Ldstr, mi.Name);

            //Load _version
            il.Emit(OpCodes.Ldstr, _version);

            //var parametersDictionaryLocal = [number of parameters]
            il.Emit(OpCodes.Ldc_I4, mi.GetParameters().Length);
            // The array length is the parameter count, e.g. 2 for Get(int id, string name), so a
            // parameterless method passes an empty array rather than null.
            il.Emit(OpCodes.Newarr, typeof(Tuple<string, object>));
            il.Emit(OpCodes.Stloc, parametersDictionaryLocal);


            // argCounter starts at 1 because argument 0 of an instance method is the proxy itself;
            // addCounter is the array index, so Get(int id, string name) fills [("id", boxed id),
            // ("name", name)].
            var argCounter = 1;
            var addCounter = 0;
            foreach (var parameter in mi.GetParameters())
            {
                il.Emit(OpCodes.Ldloc, parametersDictionaryLocal);
                il.Emit(OpCodes.Ldc_I4, addCounter);
                il.Emit(OpCodes.Ldstr, parameter.Name);
                il.Emit(OpCodes.Ldarg, argCounter);
                // If its a ValueType then box it first. Object, string, and generics pass by reference (unboxed) and we don't want to box them.
                if (parameter.ParameterType.IsValueType || parameter.ParameterType.IsGenericParameter)
                    il.Emit(OpCodes.Box, parameter.ParameterType);

                // Builds Tuple<string, object>(name, value); Stelem_Ref then pops array, index and
                // tuple in that order and stores the tuple in its slot.
                il.Emit(OpCodes.Newobj, typeof(Tuple<string, object>).GetConstructor(new[] { typeof(string), typeof(object) }));

                il.Emit(OpCodes.Stelem_Ref);

                addCounter++;
                argCounter++;
            }
            // The filled array is the last argument, the params array of the helper.
            il.Emit(OpCodes.Ldloc, parametersDictionaryLocal);

            // Void methods call SendProxyRequestVoid; all others call SendProxyRequest closed over
            // the method's return type, leaving the deserialized result on the stack for Ret.
            if (mi.ReturnType == typeof(void))
            {
                il.EmitCall(OpCodes.Call,
                    typeof(ServiceProxyFactory).GetMethod(nameof(SendProxyRequestVoid)),
                    new[] { typeof(Tuple<string, object>) });
            }
            else
            {
                il.EmitCall(OpCodes.Call,
                    typeof(ServiceProxyFactory).GetMethod(nameof(SendProxyRequest)).MakeGenericMethod(mi.ReturnType),
                    new[] { typeof(Tuple<string, object>) });
            }
            il.Emit(OpCodes.Ret);
        }


        /// <summary>
        /// Runs one non-void proxy call. If CacheableMethod lists this interface and method, a
        /// stored result for the same parameter values is returned without sending. Otherwise the
        /// request goes through SendProxyRequestImpl, a fault reply becomes a thrown exception, and
        /// the body is deserialized to TResult, or default when empty. For cacheable methods that
        /// result is stored with the method's timeout. Cache errors are logged and never fail the
        /// call; send errors are logged and rethrown.
        /// </summary>
        public static TResult SendProxyRequest<TResult>(
            IRequestorEndpoint endpoint,
            bool isWcfRest,
            bool usingShift4Authentication,
            Type serviceInterface,
            string methodName,
            string version,
            params Tuple<string, object>[] parameters)
        {
            Guid requestId = Guid.NewGuid();
            Logger.Info(
                $"RequestId: {requestId} - Entering SendProxyRequest<TResult>. Service: {serviceInterface.Name}, method: {methodName}, TResult type: {typeof(TResult).Name}");

            try
            {
                TResult result = default(TResult);

                // Get and check the cache here.
                CacheableMethod cacheableMethod = null;
                try
                {
                    if (Logger.IsDebugEnabled)
                        Logger.Debug(
                            $"RequestId: {requestId} - Checking whether this method is cached.");

                    // Try to find a cureent, pre-existing cacheable record in the cache.

                    cacheableMethod =
                        CacheableMethod.GetCacheableMethod(serviceInterface, methodName);
                }
                catch (Exception e)
                {
                    Logger.Info(
                        $"RequestId: {requestId} - An exception occurred attempting to search the BayonetCache for the current method.",
                        e);
                }


                // If there's no definition of this method as being cacheable
                // in BayonetSettings, then we can't cache so don't bother searching the cache.
                if (cacheableMethod == null)
                {
                    if (Logger.IsDebugEnabled)
                        Logger.Debug(
                            $"RequestId: {requestId} - Cacheable method not found: ServiceContract={serviceInterface.Name}, Method={methodName}. Proceeding with request.");
                }
                else
                {
                    // This method call IS cacheable and we still need to check the cache.
                    if (Logger.IsDebugEnabled)
                        Logger.Debug(
                            $"RequestId: {requestId} - Cacheable method was found: ServiceContract={serviceInterface.Name}, Method={methodName}. Proceeding with request.");


                    try
                    {
                        // Search the cache for a key corresponding to this method and these
                        // parameter values.
                        if (Logger.IsDebugEnabled)
                            Logger.Debug(
                                $"RequestId: {requestId} - Looking for a pre-existing cached value.");

                        // The cache key uses the original, not lower-cased, parameter names and
                        // the raw values from ToCacheParameters.
                        var cachedResult = Cache.GetFromCache(serviceInterface, methodName, ToCacheParameters(parameters));



                        // If the cached result isn't null then return it since we already found it in the cache.
                        
                        if (cachedResult != null)
                        {
                            Logger.Info(
                                $"RequestId: {requestId} - Cached value found. Returning as TResult={typeof(TResult).Name}");

                            // Only non-null hits reach here, so a stored null is fetched again; a
                            // value not castable to TResult throws InvalidCastException, which the
                            // catch below logs before the request goes ahead.
                            result = (TResult)cachedResult;
                            return result;
                        }

                        // There was no cached result found so we'll move on and make the request to the responder.
                        if (Logger.IsDebugEnabled)
                            Logger.Debug(
                                $"RequestId: {requestId} - Cached value not found. Proceeding with request.");
                    }
                    catch (Exception e)
                    {
                        // Just log it and keep going.
                        Logger.Error(
                            $"RequestId: {requestId} - Error getting value from cache. Proceeding with request.",
                            e);
                    }
                }


                Message result_msg = null;
                try
                {
                    // Both catches only log at Info and rethrow with a bare throw, keeping the
                    // original exception and stack.
                    result_msg = SendProxyRequestImpl(requestId, endpoint, isWcfRest, usingShift4Authentication,
                        serviceInterface, methodName, version, parameters);
                }
                catch (FaultException<ServiceFault> e)
                {
                    // Just log and rethrow since the impl will log it on the way out.
                    Logger.Info($"RequestId: {requestId} - An error occurred when attempting to send the request over the proxy.", e);
                    throw;
                }
                catch (Exception e)
                {
                    Logger.Info(
                        $"RequestId: {requestId} - Exception encountered when attempting to send request over proxy.",
                        e);
                    throw;
                }

                // A fault reply never yields a value; the exception built by
                // ExceptionFromServiceProxyFault is thrown here and nothing is cached.
                if (result_msg.IsFault) throw ExceptionFromServiceProxyFault(requestId, result_msg);

                if (Logger.IsDebugEnabled)
                    Logger.Debug(
                        $"RequestId: {requestId} - Proxy request returned without a fault. Will extract the result and return it.");

                // A null body becomes default(TResult), e.g. null for reference types or 0 for
                // int, and that default is what gets cached next.
                result = result_msg.Content != null
                    ? Deserialize<TResult>(result_msg.Content)
                    : default(TResult);


                /* This is where we cache */
                if (cacheableMethod != null)
                {
                    Logger.Info(
                        $"RequestId: {requestId} - Adding result to cache, timeout={cacheableMethod.CacheTimeout}.");

                    // We'll include methodName in the call although it's not strictly necessary since ServiceContract
                    // should have enough information to go off of assuming that:
                    // 1) The ServiceContract transform works perfectly.
                    // 2) We can't have multiple methods with the same WebGet UriTemplate on one ServiceContract.
                    // I trust #2, but we'll see how well things work if/when we allow full WCF endpoints for responders.
                    try
                    {
                        // Cache failures are logged only; the call still returns its result.
                        Cache.AddToCache(serviceInterface, methodName, ToCacheParameters(parameters), result,
                            cacheableMethod.CacheTimeout);
                    }
                    catch (Exception e)
                    {
                        // We just log and continue.
                        Logger.Error($"RequestId: {requestId} - Error setting value in cache.", e);
                    }
                }


                return result;
            }
            finally
            {
                Logger.Info(
                    $"RequestId: {requestId} - Exiting SendProxyRequest<TResult>.");
            }
        }

        /// <summary>
        /// Same flow as SendProxyRequest without the cache and without reading the reply body: the
        /// call succeeds when the reply is not a fault, and a fault reply is turned into an
        /// exception and thrown.
        /// </summary>
        public static void SendProxyRequestVoid(
            IRequestorEndpoint endpoint,
            bool isWcfRest,
            bool usingShift4Authentication,
            Type serviceInterface,
            string methodName,
            string version,
            params Tuple<string, object>[] parameters)
        {
            Guid requestId = Guid.NewGuid();
            Logger.Info(
                $"RequestId: {requestId} - Entering SendProxyRequestVoid for service: {serviceInterface.Name}, method: {methodName}");
            try
            {
                Message messageResult = null;
                try
                {
                    messageResult = SendProxyRequestImpl(requestId, endpoint, isWcfRest,
                        usingShift4Authentication, serviceInterface, methodName, version, parameters);
                }
                catch (FaultException<ServiceFault> e)
                {
                    // Just log and rethrow since the impl will log it on the way out.
                    Logger.Info($"RequestId: {requestId} - An error occurred when attempting to send the request over the proxy.", e);
                    throw;
                }
                catch (Exception e)
                {
                    Logger.Info(
                        $"RequestId: {requestId} - Exception encountered when attempting to send request over proxy.",
                        e);
                    throw;
                }

                if (messageResult.IsFault)
                {
                    if (Logger.IsDebugEnabled)
                        Logger.Debug($"Request Id: {requestId} - Remote service returned a fault.");

                    throw ExceptionFromServiceProxyFault(requestId, messageResult);
                }

                if (Logger.IsDebugEnabled)
                    Logger.Debug($"Request Id: {requestId} - Proxy request returned without a fault.");

            }
            finally
            {
                Logger.Info($"RequestId: {requestId} - Exiting SendProxyRequestVoid.");
            }
        }

        /// <summary>
        /// Builds, without throwing it, the exception for a fault reply: a
        /// FaultException&lt;ServiceFault&gt; carrying the deserialized fault when the body parses,
        /// or a plain Exception when the body is null or cannot be deserialized.
        /// </summary>
        private static Exception ExceptionFromServiceProxyFault(Guid requestId, Message response)
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug(
                    $"RequestId: {requestId} - Proxy returned a fault message. Preparing an exception to throw.");

            var result_deserializer = new DefaultSerializer();
            if (response.Content != null)
            {
                try
                {
                    if (Logger.IsDebugEnabled)
                        Logger.Debug(
                            $"RequestId: {requestId} - Attempting to deserialized the received ServiceFault.");

                    var serviceFault =
                        result_deserializer.Deserialize<ServiceFault>(response.Content);
                    if (Logger.IsDebugEnabled)
                        Logger.Debug(
                            $"RequestId: {requestId} - Deserialization succeeded.");

                    // A body that deserializes to null still yields a FaultException, with a null
                    // Detail and a fixed message.
                    if (serviceFault == null)
                        return
                            new FaultException<ServiceFault>(serviceFault,
                                "An exception occurred, but the ServiceFault is null.");

                    Logger.Info(
                        $"Fault Details: Message={serviceFault.Message}, Type={serviceFault.Type}\nStack Trace={serviceFault.StackTrace}");

                    // The fault's own message becomes the exception message, with a pointer to the
                    // Detail field.
                    return
                        new FaultException<ServiceFault>(serviceFault,
                            $"{serviceFault.Message} (See Detail field on ServiceFault for more information.");
                }
                catch (Exception e)
                {
                    // Any deserialization error is logged as a warning and replaced by a generic
                    // Exception; the error is not attached as an inner exception.
                    Logger.Warn(
                        $"RequestId: {requestId} - Unable to deserialize ServiceFault.",
                        e);

                    return new Exception(
                        $"The proxy returned a fault, but the failure reason is unknown. The message body could not be deserialized into {typeof(FaultException<ServiceFault>).Name}.");
                }
            }
            else
                return new Exception(
                    "The proxy returned a fault, but the failure reason is unknown. The message body was null.");
        }

        /// <summary>
        /// Turns a call into a request message, sends it and returns the reply. Each parameter is
        /// validated with ClassValidator and added, serialized, to a name-to-value dictionary that
        /// becomes the message body, with version and method name as key/value headers. On the WCF
        /// REST path a validation failure returns a fault message instead of throwing, and both
        /// that fault and the real reply set the status of the current web operation.
        /// </summary>
        private static Message SendProxyRequestImpl(
            Guid requestId,
            IRequestorEndpoint endpoint,
            bool isWcfRest,
            bool usingShift4Authentication,
            Type serviceInterface,
            string methodName,
            string version,
            Tuple<string, object>[] parameters)
        {


            Message response = null;

            var parameterDictionary =
                new Dictionary<string, string>();

            // Parameters are handled in declaration order; a failure on one stops the loop, so
            // later parameters are never checked or serialized.
            foreach (var param in parameters)
            {
                // We don't validate value types
                // so skip them if they are null, we don't need to validate anything.
                if (param != null &&
                    !param.GetType().IsValueType)
                {
                    if (Logger.IsDebugEnabled)
                        Logger.Debug(
                            $"RequestId: {requestId} - Preparing to validate parameter: {param.Item1}");

                    string validationResult = null;
                    try
                    {
                        // Check to see if we have a valid class instance, and if not, which properties
                        // have violations.
                        if (!ClassValidator.TryValidate(param.Item2, out validationResult))
                        {
                            Logger.Warn(
                                $"RequestId: {requestId} - Parameter, {param.Item1}, in the request from the caller failed validation. Throwing and stopping processing.");


                            var serviceFault = new ServiceFault()
                            {
                                Message = validationResult,
                                Type = FaultType.Argument
                                /* requestID is stamped by the caller */
                            };

                            // REST callers get the fault as a serialized message with the web
                            // response status set from it, and the method returns before anything
                            // is sent.
                            if (isWcfRest)
                            {
                                response = new Message();
                                response.IsFault = true;
                                response.Content = new DefaultSerializer().Serialize(serviceFault);

                                var responseContext = new Telsarel.Communication.Hosting.OperationContext.OperationResponse();

                                responseContext.SetWebOperationContextStatus(response); 
                                // direct the web response out of here instead
                                return response;
                            }
                            else
                            {
                                // Other callers get an exception; it passes through the catch
                                // below, which logs it again and rethrows it.
                                throw new FaultException<ServiceFault>(
                                    serviceFault,
                                    $"A parameter failed validation. See Detail field for more information.");
                            }
                            
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Warn(
                            $"RequestId: {requestId} - Error validating parameter: {param.Item1}",
                            e);
                        throw;
                    }
                }


                try
                {
                    // Serialization failures are logged and rethrown, so a parameter that cannot
                    // be serialized aborts the request before sending.
                    AddParameterToParameterDictionary(param, parameterDictionary);
                }
                catch (Exception e)
                {
                    Logger.Error(
                        $"RequestId: {requestId} - Error serializing and saving parameter: {param.Item1}",
                        e);
                    throw;
                }
            }

            // For Get(5, "x") the dictionary is {"id": serialized 5, "name": serialized "x"}, and
            // the whole dictionary is serialized again to form the body.
            var serializedRequestBody =
                Serialize(parameterDictionary);

            var message = new Message();
            Logger.Info($"Translating Request Id: {requestId} --> Message Id: {message.Id}");
            message.AddHeader("BAYONET_HOSTING_V1_0");
            message.AddKeyValueHeader("SERVICE_VERSION", version);
            message.AddKeyValueHeader("SVC_METHOD_NAME", methodName);
            // MessageType is the interface's short Name, so interfaces with the same Name in
            // different namespaces produce the same value.
            message.MessageType = serviceInterface.Name;
            message.Content = serializedRequestBody;

            // Stamp OperationContext Headers if needed.
            if (isWcfRest)
            {
                // REST takes precedence: when both flags are true only these operation-context
                // headers are added and the separate authentication token call is skipped.
                Telsarel.Communication.Hosting.OperationContext.OperationRequest.AddHeadersToMessage(message);
            }
            else if (usingShift4Authentication)
            {
                Telsarel.Communication.Hosting.OperationContext.OperationRequest.AddAuthenticationTokenHeaderToMessage(message);
            }


            if (Logger.IsDebugEnabled)
                Logger.Debug(
                    $"Request Id: {requestId} - Message Id: {message.Id} - Target Contract: {serviceInterface.Name} - Service Version: {version} - Target Method: {methodName}");
            if (Logger.IsDebugEnabled)
                Logger.Debug(
                    $"Message Id: {message.Id} - Sending a request to the remote endpoint.");

            // Only once any factory has created a proxy in this process is the server errors
            // container initialized before the send.
            if (HostingGlobals.HostingInUse)
                CallContextManager.TryInitializeServerErrorsContainer();
            // Blocks on the async send; its failures surface as an AggregateException to the
            // callers, which log and rethrow them.
            response = endpoint.SendRequestAsync(message).Result;
            Logger.Info($"Message Id: {message.Id} --> Response Message Id: {response.Id}");

            // On REST the reply's headers are handed to OperationResponse, which sets the current
            // web operation status from the reply.
            if (isWcfRest)
            {
                Telsarel.Communication.Hosting.OperationContext.OperationResponse responseContext =
                    new Telsarel.Communication.Hosting.OperationContext.OperationResponse(
                        response.MessageHeaders.ToList());
                responseContext.SetWebOperationContextStatus(response);
            }
            return response;
        }


        /// <summary>
        /// Keys are lower-cased, e.g. "UserId" becomes "userid"; two parameters whose names differ
        /// only by case, such as Id and id, collide and Dictionary.Add throws ArgumentException. A
        /// null value is stored as null instead of being serialized.
        /// </summary>
        private static void AddParameterToParameterDictionary(Tuple<string, object> parameter,
            Dictionary<string, string> parametersDictionary)
        {
            var parameterName = parameter.Item1.ToLower();
            var serializedParameterValue = parameter.Item2 == null ? null : Serialize(parameter.Item2);

            parametersDictionary.Add(parameterName, serializedParameterValue);
        }


        /// <summary>
        /// Keeps the original names and order with unserialized values, so Get(5, "x") gives the
        /// cache key [("id", 5), ("name", "x")].
        /// </summary>
        private static (string key, dynamic value)[] ToCacheParameters(Tuple<string, object>[] parameters)
        {
            return parameters.Select(p => (p.Item1, p.Item2)).ToArray();
        }


        /// <summary>
        /// Used for request bodies, parameters and health requests; each call creates its own
        /// DefaultSerializer.
        /// </summary>
        public static string Serialize(object _object)
        {
            return new DefaultSerializer().Serialize(_object);
        }


        /// <summary>
        /// Reverse of Serialize, used for reply bodies in SendProxyRequest.
        /// </summary>
        public static T Deserialize<T>(string serializedObject)
        {
            return new DefaultSerializer().Deserialize<T>(serializedObject);
        }


    }
}
