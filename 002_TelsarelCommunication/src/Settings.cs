/*
 * Loads the communication layer's tuning values from the application's appSettings and exposes
 * each one as a static property. Most getters follow the same lazy path: on first access they pass
 * their "Bayonet:"-prefixed key to GetSettingValue, which returns null for a missing, blank or
 * unconvertible value, and the getter then logs and stores a compiled-in default. The result is
 * kept in a static field that nothing here clears, so a value once read stays for the life of the
 * process. SigningCertThumbprints has no default and throws instead, and
 * RequiredHttpResponseHeaders gathers JSON-encoded header maps from every key sharing one prefix.
 * GetAllSettings reads most properties in a fixed order for display and drops any that throw.
 */
using System;
using System.Collections.Generic;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Settings;
using Telsarel.Libraries.Utilities;

namespace Telsarel.Communication {
    /// <summary>
    /// All state is static: one cache field per setting, shared by all callers of the class.
    /// </summary>
    public static class Settings {
        /// <summary>
        /// Resolves to this class through reflection, so the getters and GetSettingValue all log
        /// through a logger created for the Settings type.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Each key below is this prefix joined to a short name, so an appSettings entry must use
        /// the full key, for example "Bayonet:MaxMessageSize".
        /// </summary>
        public const string BAYONET_SETTING_PREFIX = "Bayonet:";

        /// <summary>
        /// Read by AllowSHA1HashAlgorithm as a bool; it falls back to false when the key is absent
        /// or its text is not "true" or "false".
        /// </summary>
        public const string ALLOW_SHA1_HASH_ALGORITHM_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "AllowSha1Algorithm";

        /// <summary>
        /// Holds one or more thumbprints separated by semicolons; unlike the other keys it has no
        /// default, and SigningCertThumbprints throws when it is missing or blank.
        /// </summary>
        public const string SIGNING_CERT_THUMBPRINT_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "SigningCertThumbprint";

        //This setting controls config param "MinimumKeySize"
        public const string MINIMUM_KEY_SIZE_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "MinAsymmetricKeySize";

        //This setting controls config param "MaximumKeySize"
        public const string MAXIMUM_KEY_SIZE_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "MaxAsymmetricKeySize";

        //This setting controls config param "AsymmetricKeyLifespan"
        public const string ASYMMETRIC_KEY_LIFESPAN_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "AsymmetricKeyLifespan";

        //This setting controls config param "MinimumTimeToKeyRamp"
        public const string MINIMUM_TIME_TO_KEY_RAMP_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "MinTimeToAsymmetricKeyRamp";

        /// <summary>
        /// Read by MaximumTimeToKeyRamp; when unset the default of 900000 is used, the same figure
        /// as SYMMETRIC_KEY_LIFESPAN.
        /// </summary>
        public const string MAXIMUM_TIME_TO_KEY_RAMP_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "MaxTimeToAsymmetricKeyRamp";

        //This setting controls config param "SymmetricKeyLifespan"
        public const string SYMMETRIC_KEY_LIFESPAN_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "SessionKeyLifespan"; // note odd name difference

        //This setting controls config param "KeyExchangeTimeout"
        public const string KEY_EXCHANGE_TIMEOUT_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "KeyExchangeTimeout";

        //This setting controls config param "MaxTotalBufferPool"
        public const string MAX_TOTAL_BUFFER_POOL_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "PacketStackMaxBufferPoolBytes";

        //This setting controls config param "MaxMessageSize"
        public const string MAX_MESSAGE_SIZE_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "MaxMessageSize";

        //This setting controls config param "PacketAckTimeout"
        public const string PACKET_ACK_TIMEOUT_PERIOD_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "PacketAckTimeout";

        //This setting controls config param "PacketStackThreadsShutdownTimeout"
        public const string PACKET_STACK_THREADS_SHUTDOWN_TIMEOUT_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "PacketStackThreadsShutdownTimeout";

        /// <summary>
        /// Read by SocketShutdownTimeout; its default of 1 is far smaller than the other timeouts
        /// here, and nothing in this class converts it, so its unit is whatever the consumer treats
        /// it as.
        /// </summary>
        public const string SOCKET_SHUTDOWN_TIMEOUT_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "SocketShutdownTimeout";

        //This setting controls config param "RequestTimeout"
        public const string MESSAGE_RESPONSE_TIMEOUT_PERIOD_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "RequestTimeout";

        /// <summary>
        /// Feeds the NetworkSendTimeout property even though this constant is named for a write
        /// timeout, so search config files for the text "NetworkSendTimeout" when looking for it;
        /// default 500.
        /// </summary>
        public const string WRITE_TIMEOUT_PERIOD_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "NetworkSendTimeout";

        //This setting controls config param "ReadBufferSize"
        public const string MAX_STREAM_READ_BUFFER_SIZE_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "ReadBufferSize";

        //This setting controls config param "RemoteEndpointMonitorInterval"
        public const string REMOTE_ENDPOINT_MONITOR_INTERVAL_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "RemoteEndpointMonitorInterval";

        /// <summary>
        /// Read by RemoteEndpointMonitorInactivityTimeout, default 60000, the same figure as the
        /// monitor interval default.
        /// </summary>
        public const string REMOTE_ENDPOINT_INACTIVITY_TIMEOUT_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "RemoteEndpointMonitorInactivityTimeout";

        //This setting controls config param "RetryConnectionDelay"
        public const string MILLISECONDS_WAIT_BEFORE_CONNECTION_RETRY_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "RetryConnectionDelay";

        //This setting controls config param "ExposeMetadata"
        public const string EXPOSE_METADATA_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "ExposeMetadata";

        //This setting controls config param "MetadataBaseAddress"
        public const string METADATA_ENDPOINT_BASE_ADDRESS_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "MetadataBaseAddress";

        //This setting controls config param "ServiceHostIdleTimeout"
        public const string SERVICE_HOST_IDLE_TIMEOUT_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "ServiceHostIdleTimeout";

        //This setting controls config param "HostReconnectTimeout" 
        public const string HOST_RECONNECT_TIMEOUT_PERIOD_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "HostReconnectTimeout";

        /// <summary>
        /// Read by ServiceStatusCacheTimeout, default 30.
        /// </summary>
        public const string SERVICE_STATUS_CACHE_TIMEOUT_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "ServiceStatusCacheTimeout";

        /// <summary>
        /// These are HTTP response headers that need to be sent w/ each response.  This map is key = header key value = header value.
        /// These headers are most often for security reasons such as those to inform a browser to use HTTPS for future communication and leverage HTTP Strict Transport Security or 
        /// to instruct the browser to not perform further/late content type detection
        /// </summary>
        public const string HTTP_RESPONSE_HEADERS_SETTING_NAME_PREFIX = Settings.BAYONET_SETTING_PREFIX + "HttpResponseHeaders";

        /// <summary>
        /// This is the max size of an http request that can come in via Incoming Http Request transport.  Any request larger than this size
        /// will be rejected.  While IIS already restricts this, this is an extra gate to limit the abuse of resources on an end-user's server
        /// </summary>
        public const string MAX_INCOMING_HTTP_REQUEST_SIZE_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "MaxIncomingHttpRequestSize";

        //This setting controls config param "UseTelemetryAppender"
        public const string USE_TELEMETRY_APPENDER_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "UseTelemetryAppender";

        /// <summary>
        /// Read by RCommandHeartbeatTimeout, default 180.
        /// </summary>
        public const string RCOMMAND_HEARTBEAT_TIMEOUT_SETTING_NAME = Settings.BAYONET_SETTING_PREFIX + "RCommandHeartbeatTimeout";

        /// <summary>
        /// Defaults used when a key is missing, blank or fails to convert; they are compiled in, so
        /// changing one needs a rebuild, while the matching config key overrides it without one.
        /// </summary>
        private const int MINIMUM_KEY_SIZE = 1024;
        private const int MAXIMUM_KEY_SIZE = 4096;
        /// <summary>
        /// 604800000 is 7 × 24 × 3,600,000; an int tops out at 2,147,483,647, so a configured
        /// lifespan longer than about 24.8 days overflows during conversion and the getter falls
        /// back to this default after logging the error.
        /// </summary>
        private const int ASYMMETRIC_KEY_LIFESPAN = 604800000; //Default is 1 week
        /// <summary>
        /// A default of 0 is stored and cached like any other value; the getters test for null, not
        /// zero, so zero never triggers a reload.
        /// </summary>
        private const int MINIMUM_TIME_TO_KEY_RAMP = 0;
        private const int MAXIMUM_TIME_TO_KEY_RAMP = 900000; //Default is 15 minutes
        private const int SYMMETRIC_KEY_LIFESPAN = 900000; //Default is 15 minutes
        private const int KEY_EXCHANGE_TIMEOUT = 10000;
        /// <summary>
        /// 20480000 is 20 × MAX_MESSAGE_SIZE, that is 20 × 1,024,000.
        /// </summary>
        private const int MAX_TOTAL_BUFFER_POOL = 20480000;
        /// <summary>
        /// 1,024,000 is 1000 × 1024.
        /// </summary>
        private const int MAX_MESSAGE_SIZE = 1024000;
        private const int PACKET_ACK_TIMEOUT_PERIOD = 5000;
        private const int PACKET_STACK_THREADS_SHUTDOWN_TIMEOUT = 30000;
        private const int SOCKET_SHUTDOWN_TIMEOUT = 1;
        private const int MESSAGE_RESPONSE_TIMEOUT_PERIOD = 60000;
        private const int WRITE_TIMEOUT_PERIOD = 500;
        /// <summary>
        /// 10240 is 10 × 1024.
        /// </summary>
        private const int MAX_STREAM_READ_BUFFER_SIZE = 10240;
        private const int REMOTE_ENDPOINT_MONITOR_INTERVAL = 60000;
        private const int REMOTE_ENDPOINT_INACTIVITY_TIMEOUT = 60000;
        private const int MILLISECONDS_WAIT_BEFORE_CONNECTION_RETRY = 5000;
        /// <summary>
        /// SHA-1 stays disallowed unless the config key is set to text that parses as true.
        /// </summary>
        private const bool ALLOW_SHA1_HASH_ALGORITHM = false;
        private const bool EXPOSE_METADATA = false;
        /// <summary>
        /// Used only when the key is absent or whitespace; an empty config value does not clear the
        /// address, it brings back this one.
        /// </summary>
        private const string METADATA_ENDPOINT_BASE_ADDRESS = "http://localhost:8189/Bayonet/Metadata/";
        /// <summary>
        /// This group is on a much smaller scale than the millisecond-sized values above; nothing
        /// here converts units, so the consumer decides what they mean.
        /// </summary>
        private const int SERVICE_HOST_IDLE_TIMEOUT = 10;
        private const int HOST_RECONNECT_TIMEOUT_PERIOD = 120;
        private const int SERVICE_STATUS_CACHE_TIMEOUT = 30;
        private const bool USE_TELEMETRY_APPENDER = true;
        private const int RCOMMAND_HEARTBEAT_TIMEOUT = 180;

        /// <summary>
        /// Null means not yet loaded; it is set only after a non-blank value is found, so a missing
        /// key leaves it null and each read tries the config again.
        /// </summary>
        private static string[] _thumbprints;
        /// <summary>
        /// Each nullable cache below is null until its getter's first call, then holds the
        /// configured or the default value; a configured 0 or negative number is cached as is,
        /// because only null means unloaded.
        /// </summary>
        private static int? _minimumKeySize;
        private static int? _maximumKeySize;
        private static int? _asymmetricKeyLifespan;
        private static int? _minimumTimeToKeyRamp;
        private static int? _maximumTimeToKeyRamp;
        private static int? _symmetricKeyLifespan;
        private static int? _keyExchangeTimeout;
        private static int? _maxTotalBufferPool;
        private static int? _maxMessageSize;
        private static int? _packetAckTimeout;
        private static int? _packetStackThreadsShutdownTimeout;
        private static int? _requestTimeout;
        private static int? _networkSendTimeout;
        private static int? _readBufferSize;
        private static int? _remoteEndpointMonitorInterval;
        private static int? _remoteEndpointMonitorInactivityTimeout;
        private static int? _socketShutdownTimeout;
        private static int? _retryConnectionDelay;
        private static bool? _exposeMetadata;
        private static bool? _allowSha1HashAlgorithm;
        /// <summary>
        /// For the string setting, null plays the role that HasValue plays for the numeric ones.
        /// </summary>
        private static string _metadataBaseAddress;
        private static int? _serviceHostIdleTimeout;
        private static int? _hostReconnectTimeout;
        private static int? _serviceStatusCacheTimeout;
        private static bool? _useTelemetryAppender;
        private static int? _rCommandHeartbeatTimeout;
        /// <summary>
        /// Built once; an empty list is cached too, so a config without header keys is scanned only
        /// on the first read.
        /// </summary>
        private static List<KeyValuePair<string, string>> _requiredHttpResponseHeaders;
        /// <summary>
        /// long rather than int, so sizes above 2,147,483,647 can be configured.
        /// </summary>
        private static long? _maxIncomingHttpRequestSize;

        /// <summary>
        /// Gets a list of the SHA1 hash bytes for the certs that are approved for signing messages.
        /// </summary>
        public static string[] SigningCertThumbprints {
            // Splits on ';' without trimming or dropping empty parts: "AB;CD" gives ["AB","CD"],
            // "AB; CD" keeps the leading space in " CD", and "AB;;CD" yields three entries with an
            // empty middle one.
            get {
                if (_thumbprints == null) {
                    string thumbprintString = System.Configuration.ConfigurationManager.AppSettings[SIGNING_CERT_THUMBPRINT_SETTING_NAME];
                    if (!string.IsNullOrWhiteSpace(thumbprintString)) {
                        string[] thumbprintArray = thumbprintString.Split(';');
                        if (thumbprintArray.Length > 0) {
                            _thumbprints = thumbprintArray;
                        } else {
                            throw new Exception("Signing cert thumbprint(s) were not found.");
                        }
                    } else {
                        // Thrown when the key is absent or whitespace; nothing is cached in that
                        // case, so the exception is raised again on every read.
                        throw new Exception("Signing cert thumbprint(s) were not found.");
                    }
                }

                // Every call returns the same array instance, so an element changed by one caller
                // is seen by all later callers.
                return _thumbprints;
            }
        }

        /// <summary>
        /// The getters from here on share one pattern: return the cache if set, otherwise ask
        /// GetSettingValue, and if that yields null log the default at Info and cache it. Example:
        /// "2048" caches 2048, while "2k" fails conversion, GetSettingValue logs an error and
        /// returns null, and 1024 is cached.
        /// </summary>
        public static int MinimumKeySize {
            get {
                if (_minimumKeySize.HasValue) {
                    return _minimumKeySize.Value;
                }

                // GetSettingValue catches its own exceptions and returns null for them, which lets
                // the default step below act as the single fallback.
                _minimumKeySize = Settings.GetSettingValue<int?>(MINIMUM_KEY_SIZE_SETTING_NAME);

                if (!_minimumKeySize.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", MINIMUM_KEY_SIZE_SETTING_NAME, MINIMUM_KEY_SIZE));
                    // Storing the default in the cache means the Info line is written once per
                    // process, not on every read.
                    _minimumKeySize = MINIMUM_KEY_SIZE;
                }
                
                return _minimumKeySize.Value;
            }
        }

        /// <summary>
        /// Same lazy pattern as MinimumKeySize with a default of 4096; the two are read
        /// independently, so each can come from config or default on its own.
        /// </summary>
        public static int MaximumKeySize {
            get {
                if (_maximumKeySize.HasValue) {
                    return _maximumKeySize.Value;
                }

                _maximumKeySize = Settings.GetSettingValue<int?>(MAXIMUM_KEY_SIZE_SETTING_NAME);

                if (!_maximumKeySize.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", MAXIMUM_KEY_SIZE_SETTING_NAME, MAXIMUM_KEY_SIZE));
                    _maximumKeySize = MAXIMUM_KEY_SIZE;
                }

                return _maximumKeySize.Value;
            }
        }

        /// <summary>
        /// Default 604800000; see the note on ASYMMETRIC_KEY_LIFESPAN for the largest value an int
        /// can hold.
        /// </summary>
        public static int AsymmetricKeyLifespan {
            get {
                if (_asymmetricKeyLifespan.HasValue) {
                    return _asymmetricKeyLifespan.Value;
                }

                _asymmetricKeyLifespan = Settings.GetSettingValue<int?>(ASYMMETRIC_KEY_LIFESPAN_SETTING_NAME);

                if (!_asymmetricKeyLifespan.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", ASYMMETRIC_KEY_LIFESPAN_SETTING_NAME, ASYMMETRIC_KEY_LIFESPAN));
                    _asymmetricKeyLifespan = ASYMMETRIC_KEY_LIFESPAN;
                }

                return _asymmetricKeyLifespan.Value;
            }
        }

        /// <summary>
        /// Default 0; since only null counts as unloaded, the 0 is cached after the first read just
        /// like a configured number.
        /// </summary>
        public static int MinimumTimeToKeyRamp {
            get {
                if (_minimumTimeToKeyRamp.HasValue) {
                    return _minimumTimeToKeyRamp.Value;
                }

                _minimumTimeToKeyRamp = Settings.GetSettingValue<int?>(MINIMUM_TIME_TO_KEY_RAMP_SETTING_NAME);

                if (!_minimumTimeToKeyRamp.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", MINIMUM_TIME_TO_KEY_RAMP_SETTING_NAME, MINIMUM_TIME_TO_KEY_RAMP));
                    _minimumTimeToKeyRamp = MINIMUM_TIME_TO_KEY_RAMP;
                }

                return _minimumTimeToKeyRamp.Value;
            }
        }

        /// <summary>
        /// Default 900000, read from "Bayonet:MaxTimeToAsymmetricKeyRamp".
        /// </summary>
        public static int MaximumTimeToKeyRamp {
            get {
                if (_maximumTimeToKeyRamp.HasValue) {
                    return _maximumTimeToKeyRamp.Value;
                }

                _maximumTimeToKeyRamp = Settings.GetSettingValue<int?>(MAXIMUM_TIME_TO_KEY_RAMP_SETTING_NAME);

                if (!_maximumTimeToKeyRamp.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", MAXIMUM_TIME_TO_KEY_RAMP_SETTING_NAME, MAXIMUM_TIME_TO_KEY_RAMP));
                    _maximumTimeToKeyRamp = MAXIMUM_TIME_TO_KEY_RAMP;
                }

                return _maximumTimeToKeyRamp.Value;
            }
        }

        /// <summary>
        /// Loaded from the key ending in "SessionKeyLifespan", not "SymmetricKeyLifespan"; a config
        /// entry under the latter name is ignored and the 900000 default applies.
        /// </summary>
        public static int SymmetricKeyLifespan {
            get {
                if (_symmetricKeyLifespan.HasValue) {
                    return _symmetricKeyLifespan.Value;
                }

                _symmetricKeyLifespan = Settings.GetSettingValue<int?>(SYMMETRIC_KEY_LIFESPAN_SETTING_NAME);

                if (!_symmetricKeyLifespan.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", SYMMETRIC_KEY_LIFESPAN_SETTING_NAME, SYMMETRIC_KEY_LIFESPAN));
                    _symmetricKeyLifespan = SYMMETRIC_KEY_LIFESPAN;
                }

                return _symmetricKeyLifespan.Value;
            }
        }

        //Used for timing the Session Key Request
        public static int KeyExchangeTimeout {
            // Default 10000; text like "10,000" fails integer parsing because thousands separators
            // are not accepted, and the default is used instead.
            get {
                if (_keyExchangeTimeout.HasValue) {
                    return _keyExchangeTimeout.Value;
                }

                _keyExchangeTimeout = Settings.GetSettingValue<int?>(KEY_EXCHANGE_TIMEOUT_SETTING_NAME);

                if (!_keyExchangeTimeout.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", KEY_EXCHANGE_TIMEOUT_SETTING_NAME, KEY_EXCHANGE_TIMEOUT));
                    _keyExchangeTimeout = KEY_EXCHANGE_TIMEOUT;
                }

                return _keyExchangeTimeout.Value;
            }
        }
        
        /// <summary>
        /// Read from "Bayonet:PacketStackMaxBufferPoolBytes"; default 20480000, twenty times the
        /// default MaxMessageSize.
        /// </summary>
        public static int MaxTotalBufferPool {
            get {
                if (_maxTotalBufferPool.HasValue) {
                    return _maxTotalBufferPool.Value;
                }

                _maxTotalBufferPool = Settings.GetSettingValue<int?>(MAX_TOTAL_BUFFER_POOL_SETTING_NAME);

                if (!_maxTotalBufferPool.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", MAX_TOTAL_BUFFER_POOL_SETTING_NAME, MAX_TOTAL_BUFFER_POOL));
                    _maxTotalBufferPool = MAX_TOTAL_BUFFER_POOL;
                }

                return _maxTotalBufferPool.Value;
            }
        }

        // a single message (from builder) cannot be larger than this natively, messages larger than this will be broken up into multiple
        // message parts in PacketBroker
        public static int MaxMessageSize {
            // Default 1024000; the value is taken as configured, with no check against
            // MaxTotalBufferPool.
            get {
                if (_maxMessageSize.HasValue) {
                    return _maxMessageSize.Value;
                }

                _maxMessageSize = Settings.GetSettingValue<int?>(MAX_MESSAGE_SIZE_SETTING_NAME);

                if (!_maxMessageSize.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", MAX_MESSAGE_SIZE_SETTING_NAME, MAX_MESSAGE_SIZE));
                    _maxMessageSize = MAX_MESSAGE_SIZE;
                }
                
                return _maxMessageSize.Value;
            }
        }

        /// <summary>
        /// Default 5000, the same figure as the RetryConnectionDelay default.
        /// </summary>
        public static int PacketAckTimeout {
            get {
                if (_packetAckTimeout.HasValue) {
                    return _packetAckTimeout.Value;
                }

                _packetAckTimeout = Settings.GetSettingValue<int?>(PACKET_ACK_TIMEOUT_PERIOD_SETTING_NAME);

                if (!_packetAckTimeout.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", PACKET_ACK_TIMEOUT_PERIOD_SETTING_NAME, PACKET_ACK_TIMEOUT_PERIOD));
                    _packetAckTimeout = PACKET_ACK_TIMEOUT_PERIOD;
                }
                
                return _packetAckTimeout.Value;
            }
        }

        /// <summary>
        /// Default 30000.
        /// </summary>
        public static int PacketStackThreadsShutdownTimeout {
            get {
                if (_packetStackThreadsShutdownTimeout.HasValue) {
                    return _packetStackThreadsShutdownTimeout.Value;
                }

                _packetStackThreadsShutdownTimeout = Settings.GetSettingValue<int?>(PACKET_STACK_THREADS_SHUTDOWN_TIMEOUT_SETTING_NAME);

                if (!_packetStackThreadsShutdownTimeout.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", PACKET_STACK_THREADS_SHUTDOWN_TIMEOUT_SETTING_NAME, PACKET_STACK_THREADS_SHUTDOWN_TIMEOUT));
                    _packetStackThreadsShutdownTimeout = PACKET_STACK_THREADS_SHUTDOWN_TIMEOUT;
                }
                
                return _packetStackThreadsShutdownTimeout.Value;
            }
        }

        /// <summary>
        /// Read from "Bayonet:RequestTimeout" through the MESSAGE_RESPONSE_TIMEOUT_PERIOD key
        /// constant; default 60000.
        /// </summary>
        public static int RequestTimeout {
            get {
                if (_requestTimeout.HasValue) {
                    return _requestTimeout.Value;
                }

                _requestTimeout = Settings.GetSettingValue<int?>(MESSAGE_RESPONSE_TIMEOUT_PERIOD_SETTING_NAME);

                if (!_requestTimeout.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", MESSAGE_RESPONSE_TIMEOUT_PERIOD_SETTING_NAME, MESSAGE_RESPONSE_TIMEOUT_PERIOD));
                    _requestTimeout = MESSAGE_RESPONSE_TIMEOUT_PERIOD;
                }

                return _requestTimeout.Value;
            }
        }

        /// <summary>
        /// Default 500.
        /// </summary>
        public static int NetworkSendTimeout {
            get {
                if (_networkSendTimeout.HasValue) {
                    return _networkSendTimeout.Value;
                }

                _networkSendTimeout = Settings.GetSettingValue<int?>(WRITE_TIMEOUT_PERIOD_SETTING_NAME);

                if (!_networkSendTimeout.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", WRITE_TIMEOUT_PERIOD_SETTING_NAME, WRITE_TIMEOUT_PERIOD));
                    _networkSendTimeout = WRITE_TIMEOUT_PERIOD;
                }

                return _networkSendTimeout.Value;
            }
        }

        /// <summary>
        /// Default 10240.
        /// </summary>
        public static int ReadBufferSize {
            get {
                if (_readBufferSize.HasValue) {
                    return _readBufferSize.Value;
                }

                _readBufferSize = Settings.GetSettingValue<int?>(MAX_STREAM_READ_BUFFER_SIZE_SETTING_NAME);

                if (!_readBufferSize.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", MAX_STREAM_READ_BUFFER_SIZE_SETTING_NAME, MAX_STREAM_READ_BUFFER_SIZE));
                    _readBufferSize = MAX_STREAM_READ_BUFFER_SIZE;
                }

                return _readBufferSize.Value;
            }
        }

        /// <summary>
        /// Default 60000.
        /// </summary>
        public static int RemoteEndpointMonitorInterval {
            get {
                if (_remoteEndpointMonitorInterval.HasValue) {
                    return _remoteEndpointMonitorInterval.Value;
                }

                _remoteEndpointMonitorInterval = Settings.GetSettingValue<int?>(REMOTE_ENDPOINT_MONITOR_INTERVAL_SETTING_NAME);

                if (!_remoteEndpointMonitorInterval.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", REMOTE_ENDPOINT_MONITOR_INTERVAL_SETTING_NAME, REMOTE_ENDPOINT_MONITOR_INTERVAL));
                    _remoteEndpointMonitorInterval = REMOTE_ENDPOINT_MONITOR_INTERVAL;
                }

                return _remoteEndpointMonitorInterval.Value;
            }
        }

        /// <summary>
        /// Default 60000.
        /// </summary>
        public static int RemoteEndpointMonitorInactivityTimeout {
            get {
                if (_remoteEndpointMonitorInactivityTimeout.HasValue) {
                    return _remoteEndpointMonitorInactivityTimeout.Value;
                }

                _remoteEndpointMonitorInactivityTimeout = Settings.GetSettingValue<int?>(REMOTE_ENDPOINT_INACTIVITY_TIMEOUT_SETTING_NAME);

                if (!_remoteEndpointMonitorInactivityTimeout.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", REMOTE_ENDPOINT_INACTIVITY_TIMEOUT_SETTING_NAME, REMOTE_ENDPOINT_INACTIVITY_TIMEOUT));
                    _remoteEndpointMonitorInactivityTimeout = REMOTE_ENDPOINT_INACTIVITY_TIMEOUT;
                }

                return _remoteEndpointMonitorInactivityTimeout.Value;
            }
        }

        /// <summary>
        /// Default 1.
        /// </summary>
        public static int SocketShutdownTimeout {
            get {
                if (_socketShutdownTimeout.HasValue) {
                    return _socketShutdownTimeout.Value;
                }

                _socketShutdownTimeout = Settings.GetSettingValue<int?>(SOCKET_SHUTDOWN_TIMEOUT_SETTING_NAME);

                if (!_socketShutdownTimeout.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", SOCKET_SHUTDOWN_TIMEOUT_SETTING_NAME, SOCKET_SHUTDOWN_TIMEOUT));
                    _socketShutdownTimeout = SOCKET_SHUTDOWN_TIMEOUT;
                }

                return _socketShutdownTimeout.Value;
            }
        }

        /// <summary>
        /// Default 5000, read from "Bayonet:RetryConnectionDelay".
        /// </summary>
        public static int RetryConnectionDelay {
            get {
                if (_retryConnectionDelay.HasValue) {
                    return _retryConnectionDelay.Value;
                }

                _retryConnectionDelay = Settings.GetSettingValue<int?>(MILLISECONDS_WAIT_BEFORE_CONNECTION_RETRY_SETTING_NAME);

                if (!_retryConnectionDelay.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", MILLISECONDS_WAIT_BEFORE_CONNECTION_RETRY_SETTING_NAME, MILLISECONDS_WAIT_BEFORE_CONNECTION_RETRY));
                    _retryConnectionDelay = MILLISECONDS_WAIT_BEFORE_CONNECTION_RETRY;
                }

                return _retryConnectionDelay.Value;
            }
        }

        /// <summary>
        /// Bool parsing accepts "true" or "false" in any letter case with surrounding spaces; "1",
        /// "yes" or "on" throw inside GetSettingValue and the default false is used.
        /// </summary>
        public static bool ExposeMetadata {
            get {
                if (_exposeMetadata.HasValue) {
                    return _exposeMetadata.Value;
                }

                _exposeMetadata = Settings.GetSettingValue<bool?>(EXPOSE_METADATA_SETTING_NAME);

                if (!_exposeMetadata.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", EXPOSE_METADATA_SETTING_NAME, EXPOSE_METADATA));
                    _exposeMetadata = EXPOSE_METADATA;
                }
                
                return _exposeMetadata.Value;
            }
        }

        /// <summary>
        /// Same bool rules as ExposeMetadata; only text that parses as true turns SHA-1 on,
        /// anything else leaves the default false.
        /// </summary>
        public static bool AllowSHA1HashAlgorithm {
            get {
                if (_allowSha1HashAlgorithm.HasValue) {
                    return _allowSha1HashAlgorithm.Value;
                }

                _allowSha1HashAlgorithm = Settings.GetSettingValue<bool?>(ALLOW_SHA1_HASH_ALGORITHM_SETTING_NAME);

                if (!_allowSha1HashAlgorithm.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", ALLOW_SHA1_HASH_ALGORITHM_SETTING_NAME, ALLOW_SHA1_HASH_ALGORITHM));
                    _allowSha1HashAlgorithm = ALLOW_SHA1_HASH_ALGORITHM;
                }

                return _allowSha1HashAlgorithm.Value;
            }
        }

        /// <summary>
        /// Uses null instead of HasValue as the unloaded marker. For a string, GetSettingValue
        /// skips the nullable unwrapping and ChangeType returns the text unchanged, so surrounding
        /// spaces in a non-blank value are kept, while a blank value yields null and the default
        /// address.
        /// </summary>
        public static string MetadataBaseAddress {
            get {
                if (_metadataBaseAddress != null) {
                    return _metadataBaseAddress;
                }

                _metadataBaseAddress = Settings.GetSettingValue<string>(METADATA_ENDPOINT_BASE_ADDRESS_SETTING_NAME);

                if (_metadataBaseAddress == null) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", METADATA_ENDPOINT_BASE_ADDRESS_SETTING_NAME, METADATA_ENDPOINT_BASE_ADDRESS));
                    _metadataBaseAddress = METADATA_ENDPOINT_BASE_ADDRESS;
                }
                
                return _metadataBaseAddress;
            }
        }

        /// <summary>
        /// Default 10.
        /// </summary>
        public static int ServiceHostIdleTimeout {
            get {
                if (_serviceHostIdleTimeout.HasValue) {
                    return _serviceHostIdleTimeout.Value;
                }

                _serviceHostIdleTimeout = Settings.GetSettingValue<int?>(SERVICE_HOST_IDLE_TIMEOUT_SETTING_NAME);

                if (!_serviceHostIdleTimeout.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", SERVICE_HOST_IDLE_TIMEOUT_SETTING_NAME, SERVICE_HOST_IDLE_TIMEOUT));
                    _serviceHostIdleTimeout = SERVICE_HOST_IDLE_TIMEOUT;
                }

                return _serviceHostIdleTimeout.Value;
            }
        }

        /// <summary>
        /// Default 120.
        /// </summary>
        public static int HostReconnectTimeout {
            get {
                if (_hostReconnectTimeout.HasValue) {
                    return _hostReconnectTimeout.Value;
                }

                _hostReconnectTimeout = Settings.GetSettingValue<int?>(HOST_RECONNECT_TIMEOUT_PERIOD_SETTING_NAME);

                if (!_hostReconnectTimeout.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", HOST_RECONNECT_TIMEOUT_PERIOD_SETTING_NAME, HOST_RECONNECT_TIMEOUT_PERIOD));
                    _hostReconnectTimeout = HOST_RECONNECT_TIMEOUT_PERIOD;
                }

                return _hostReconnectTimeout.Value;
            }
        }

        /// <summary>
        /// Default true, so this is the one bool here that is on unless config turns it off; a
        /// value that fails to parse also leaves it on.
        /// </summary>
        public static bool UseTelemetryAppender {
            get {
                if (_useTelemetryAppender.HasValue) {
                    return _useTelemetryAppender.Value;
                }

                _useTelemetryAppender = Settings.GetSettingValue<bool?>(USE_TELEMETRY_APPENDER_SETTING_NAME);

                if (!_useTelemetryAppender.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", USE_TELEMETRY_APPENDER_SETTING_NAME, USE_TELEMETRY_APPENDER));
                    _useTelemetryAppender = USE_TELEMETRY_APPENDER;
                }

                return _useTelemetryAppender.Value;
            }
        }

        /// <summary>
        /// How often to send a heartbeat from the RCommand service to the RControl (via Bayonet Client)
        /// </summary>
        public static int RCommandHeartbeatTimeout {
            // Default 180.
            get {
                if (_rCommandHeartbeatTimeout.HasValue) {
                    return _rCommandHeartbeatTimeout.Value;
                }

                _rCommandHeartbeatTimeout = Settings.GetSettingValue<int?>(RCOMMAND_HEARTBEAT_TIMEOUT_SETTING_NAME);

                if (!_rCommandHeartbeatTimeout.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", RCOMMAND_HEARTBEAT_TIMEOUT_SETTING_NAME, RCOMMAND_HEARTBEAT_TIMEOUT));
                    _rCommandHeartbeatTimeout = RCOMMAND_HEARTBEAT_TIMEOUT;
                }
            
                return _rCommandHeartbeatTimeout.Value;
            }
        }

        /// <summary>
        /// Default 30.
        /// </summary>
        public static int ServiceStatusCacheTimeout {
            get {
                if (_serviceStatusCacheTimeout.HasValue) {
                    return _serviceStatusCacheTimeout.Value;
                }

                _serviceStatusCacheTimeout = Settings.GetSettingValue<int?>(SERVICE_STATUS_CACHE_TIMEOUT_SETTING_NAME);

                if (!_serviceStatusCacheTimeout.HasValue) {
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", SERVICE_STATUS_CACHE_TIMEOUT_SETTING_NAME, SERVICE_STATUS_CACHE_TIMEOUT));
                    _serviceStatusCacheTimeout = SERVICE_STATUS_CACHE_TIMEOUT;
                }

                return _serviceStatusCacheTimeout.Value;
            }
        }

        /// <summary>
        /// Read as long?, so the conversion targets Int64 and values above the int range are
        /// accepted.
        /// </summary>
        public static long MaxIncomingHttpRequestSize {
            get {
                if (_maxIncomingHttpRequestSize.HasValue) {
                    return _maxIncomingHttpRequestSize.Value;
                }

                _maxIncomingHttpRequestSize = Settings.GetSettingValue<long?>(MAX_INCOMING_HTTP_REQUEST_SIZE_SETTING_NAME);

                if (!_maxIncomingHttpRequestSize.HasValue) {
                    // 1024 × 256 = 262,144, one quarter of 1,048,576.
                    const long quarterMb = 1024 * 256;
                    Logger.Info(string.Format("Setting: {0} - Using default setting. Default value: {1}", MAX_INCOMING_HTTP_REQUEST_SIZE_SETTING_NAME, quarterMb));
                    _maxIncomingHttpRequestSize = quarterMb;
                }

                return _maxIncomingHttpRequestSize.Value;
            }
        }

        /// <summary>
        /// Collects headers from every appSettings key that starts with the prefix, not only the
        /// exact prefix key, so several keys can each contribute a JSON object of header names and
        /// values.
        /// </summary>
        public static List<KeyValuePair<string, string>> RequiredHttpResponseHeaders {
            get {
                if (_requiredHttpResponseHeaders != null) {
                    return _requiredHttpResponseHeaders;
                }
                
                // The list is created before the scan and is the one returned on every later read.
                _requiredHttpResponseHeaders = new List<KeyValuePair<string, string>>();

                // Key filter handed to SettingsHelper.GetValuesFromConfig; string.StartsWith is
                // case-sensitive, so "Bayonet:HttpResponseHeadersHsts" matches but the same key
                // written in lower case does not.
                bool WithKeys(string key) {
                    bool hasPrefix = key.StartsWith(HTTP_RESPONSE_HEADERS_SETTING_NAME_PREFIX);
                    if (hasPrefix) {
                        Logger.Info(string.Format("Found required http response header config: {0}", key));
                    }
                    return hasPrefix;
                }

                // Value parser handed over with WithKeys; it expects a JSON object whose members
                // are all strings, for example
                // {"X-Content-Type-Options":"nosniff","X-Frame-Options":"DENY"}, which yields two
                // pairs.
                List<KeyValuePair<string, string>> GetNameValuesWithin(string value) {
                    bool isExpectedValueMissing = true;
                    List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
                    // Invalid JSON, a null result or an object with no members all leave
                    // isExpectedValueMissing true, which leads to the warning and null return
                    // below.
                    if (value.TryDeserializeFromJson(out Dictionary<string, string> values) && values != null && values.Keys.Count > 0) {
                        try {
                            Logger.Info("Found http response header key-value pair(s).");
                            foreach (string configKey in values.Keys) {
                                string configValue = values[configKey];
                                KeyValuePair<string, string> pair = new KeyValuePair<string, string>(configKey, configValue);
                                Logger.Info(string.Format("key={0}, value={1}", configKey, configValue));
                                pairs.Add(pair);
                            }

                            // Cleared only after every pair has been added; if the copy loop
                            // throws, the catch logs a warning, the flag stays true, and the pairs
                            // gathered so far are dropped by the null return.
                            isExpectedValueMissing = false;
                        } catch (Exception ex) {
                            Logger.Warn("There was an error parsing one of the key value pairs.", ex);
                        }
                    }

                    // Returning null marks this key as contributing nothing; the merge step below
                    // skips null lists rather than failing.
                    if (isExpectedValueMissing) {
                        Logger.Warn("An http response header is defined in the App/Web.config file but no key=value pair was found. This is invalid. Will not send any headers for the empty appSetting value.");
                        return null;
                    }

                    return pairs;
                }

                try {
                    // Each element of the result has the type GetNameValuesWithin returns, so null
                    // entries are possible and are skipped below.
                    List<List<KeyValuePair<string, string>>> headerResults = SettingsHelper.GetValuesFromConfig<List<KeyValuePair<string, string>>>(WithKeys, GetNameValuesWithin);
                    if (headerResults != null && headerResults.Count > 0) {
                        foreach (List<KeyValuePair<string, string>> pairs in headerResults) {
                            if (pairs != null) {
                                // Pairs are appended without removing duplicates: two keys that
                                // both set "X-Frame-Options" produce two entries with that name.
                                foreach (KeyValuePair<string, string> pair in pairs) {
                                    _requiredHttpResponseHeaders.Add(pair);
                                }
                            }
                        }
                    } else {
                        // An empty cached list is returned in this case, so callers add no extra
                        // headers.
                        Logger.Info(string.Format("Setting: {0} - not found. No additional http response headers will be returned beyond what the application already returns.", HTTP_RESPONSE_HEADERS_SETTING_NAME_PREFIX));
                    }

                    return _requiredHttpResponseHeaders;
                }
                catch (Exception ex) {
                    // Unlike the other getters, failures here are not swallowed: the exception is
                    // logged and rethrown to the caller. GetAllSettings does not read this
                    // property, so it does not see this exception.
                    Logger.Warn("There was a problem reading in HTTP Response headers for one or more settings. This could be a security concern. Please resolve the problem and restart the service.", ex);
                    throw;
                }
            }
        }       

        /// <summary>
        /// Converts a single appSettings value to T; every call in this class passes a nullable
        /// value type or string, so default(T) is null and callers read null as "use the default".
        /// </summary>
        private static T GetSettingValue<T>(string settingName) {
            try {
                Logger.Info(string.Format("Load Setting: {0}. Searching the configuration file for this setting.", settingName));

                // AppSettings returns null for an absent key, which the blank check below handles
                // the same way as an empty or whitespace value.
                string settingString = System.Configuration.ConfigurationManager.AppSettings[settingName];

                if (!string.IsNullOrWhiteSpace(settingString)) {
                    // The raw value text is logged at Info level for every setting that is found.
                    Logger.Info(string.Format("Load Setting: {0}. Setting found. Value found: {1}", settingName, settingString));
                    
                    Type settingType = typeof(T);

                    if (Logger.IsDebugEnabled) {
                        Logger.Debug("Getting the type underlying the nullable type if any for this setting.");
                    }
                    
                    // Convert.ChangeType cannot target Nullable<T> directly, so for int? the
                    // conversion is done to int and the boxed result is later unboxed to int?; for
                    // string the underlying type is null and the else branch is taken.
                    Type underlyingNullableType = Nullable.GetUnderlyingType(settingType);

                    object typedSetting;
                    if (underlyingNullableType != null) {
                        if (Logger.IsDebugEnabled) {
                            Logger.Debug(string.Format("Setting type is nullable {0}. Will cast setting now.", underlyingNullableType.Name));
                        }

                        // Uses the current culture; for integers the text must be a plain,
                        // optionally signed number, so " -5 " gives -5, while "5.0" or "1e3" throw
                        // FormatException.
                        typedSetting = Convert.ChangeType(settingString, underlyingNullableType);

                        if (Logger.IsDebugEnabled) {
                            Logger.Debug("Setting cast successfully to destination type.");
                        }
                    } else {
                        if (Logger.IsDebugEnabled) {
                            Logger.Debug("Setting type is not-nullable. Will cast setting now.");
                        }

                        // For string this returns the same text; no trimming happens.
                        typedSetting = Convert.ChangeType(settingString, settingType);

                        if (Logger.IsDebugEnabled) {
                            Logger.Debug("Setting cast successfully to destination type.");
                        }
                    }

                    if (Logger.IsDebugEnabled) {
                        Logger.Debug(string.Format("Setting value after cast: {0}", typedSetting));
                    }

                    // Unboxing an int to int? is allowed, so this cast works for each conversion
                    // made above.
                    return (T)typedSetting;
                } else {
                    Logger.Info(string.Format("Load Setting: {0}. Setting not found.", settingName));
                    return default(T);
                }
            } catch (Exception ex) {
                Logger.Error(string.Format("Load Setting: {0} - Error retrieving the setting.", settingName), ex);
                return default(T);
            }
        }

        /// <summary>
        /// Builds a name/value list in a fixed order for display; each name comes from nameof, so
        /// it is the property name rather than the config key. Reading each property here also
        /// loads and caches it, with the same Info logging as a normal first read.
        /// </summary>
        public static List<Tuple<string, string>> GetAllSettings() {
            List<Tuple<string, string>> settings = new List<Tuple<string, string>>();

            #region SigningCertThumbprints
            try {
                // Rejoins the split thumbprints with ';'. When the key is missing the getter
                // throws and this empty catch leaves the entry out, so the list has no
                // SigningCertThumbprints item at all rather than an empty one.
                settings.Add(new Tuple<string, string>(nameof(SigningCertThumbprints), string.Join(";", SigningCertThumbprints)));
            } catch {
            }
            #endregion
            #region MinimumKeySize
            try {
                // From here on each getter handles its own conversion failures by using a default,
                // so these entries appear even when their keys are missing from config.
                settings.Add(new Tuple<string, string>(nameof(MinimumKeySize), MinimumKeySize.ToString()));
            } catch {
            }
            #endregion
            #region MaximumKeySize
            try {
                settings.Add(new Tuple<string, string>(nameof(MaximumKeySize), MaximumKeySize.ToString()));
            } catch {
            }
            #endregion
            #region AsymmetricKeyLifespan
            try {
                settings.Add(new Tuple<string, string>(nameof(AsymmetricKeyLifespan), AsymmetricKeyLifespan.ToString()));
            } catch {
            }
            #endregion
            #region MinimumTimeToKeyRamp
            try {
                settings.Add(new Tuple<string, string>(nameof(MinimumTimeToKeyRamp), MinimumTimeToKeyRamp.ToString()));
            } catch {
            }
            #endregion
            #region MaximumTimeToKeyRamp
            try {
                settings.Add(new Tuple<string, string>(nameof(MaximumTimeToKeyRamp), MaximumTimeToKeyRamp.ToString()));
            } catch {
            }
            #endregion
            #region SymmetricKeyLifespan
            try {
                settings.Add(new Tuple<string, string>(nameof(SymmetricKeyLifespan), SymmetricKeyLifespan.ToString()));
            } catch {
            }
            #endregion
            #region KeyExchangeTimeout
            try {
                settings.Add(new Tuple<string, string>(nameof(KeyExchangeTimeout), KeyExchangeTimeout.ToString()));
            } catch {
            }
            #endregion
            #region MaxTotalBufferPool
            try {
                settings.Add(new Tuple<string, string>(nameof(MaxTotalBufferPool), MaxTotalBufferPool.ToString()));
            } catch {
            }
            #endregion
            #region MaxMessageSize
            try {
                settings.Add(new Tuple<string, string>(nameof(MaxMessageSize), MaxMessageSize.ToString()));
            } catch {
            }
            #endregion
            #region PacketAckTimeout
            try {
                settings.Add(new Tuple<string, string>(nameof(PacketAckTimeout), PacketAckTimeout.ToString()));
            } catch {
            }
            #endregion
            #region PacketStackThreadsShutdownTimeout
            try {
                settings.Add(new Tuple<string, string>(nameof(PacketStackThreadsShutdownTimeout), PacketStackThreadsShutdownTimeout.ToString()));
            } catch {
            }
            #endregion
            #region RequestTimeout
            try {
                settings.Add(new Tuple<string, string>(nameof(RequestTimeout), RequestTimeout.ToString()));
            } catch {
            }
            #endregion
            #region NetworkSendTimeout
            try {
                settings.Add(new Tuple<string, string>(nameof(NetworkSendTimeout), NetworkSendTimeout.ToString()));
            } catch {
            }
            #endregion
            #region ReadBufferSize
            try {
                settings.Add(new Tuple<string, string>(nameof(ReadBufferSize), ReadBufferSize.ToString()));
            } catch {
            }
            #endregion
            #region RemoteEndpointMonitorInterval
            try {
                settings.Add(new Tuple<string, string>(nameof(RemoteEndpointMonitorInterval), RemoteEndpointMonitorInterval.ToString()));
            } catch {
            }
            #endregion
            #region RemoteEndpointMonitorInactivityTimeout
            try {
                settings.Add(new Tuple<string, string>(nameof(RemoteEndpointMonitorInactivityTimeout), RemoteEndpointMonitorInactivityTimeout.ToString()));
            } catch {
            }
            #endregion
            #region SocketShutdownTimeout
            try {
                settings.Add(new Tuple<string, string>(nameof(SocketShutdownTimeout), SocketShutdownTimeout.ToString()));
            } catch {
            }
            #endregion
            #region RetryConnectionDelay
            try {
                settings.Add(new Tuple<string, string>(nameof(RetryConnectionDelay), RetryConnectionDelay.ToString()));
            } catch {
            }
            #endregion
            #region MetadataBaseAddress
            try {
                // Already a string, so it is added without ToString; it holds the default address
                // when config is blank.
                settings.Add(new Tuple<string, string>(nameof(MetadataBaseAddress), MetadataBaseAddress));
            } catch {
            }
            #endregion
            #region ServiceHostIdleTimeout
            try {
                settings.Add(new Tuple<string, string>(nameof(ServiceHostIdleTimeout), ServiceHostIdleTimeout.ToString()));
            } catch {
            }
            #endregion
            #region HostReconnectTimeout
            try {
                settings.Add(new Tuple<string, string>(nameof(HostReconnectTimeout), HostReconnectTimeout.ToString()));
            } catch {
            }
            #endregion
            #region UseTelemetryAppender
            try {
                // bool.ToString gives "True" or "False", capitalized, and that text parses back
                // through the bool conversion in GetSettingValue.
                settings.Add(new Tuple<string, string>(nameof(UseTelemetryAppender), UseTelemetryAppender.ToString()));
            } catch {
            }
            #endregion
            #region RCommandHeartbeatTimeout
            try {
                settings.Add(new Tuple<string, string>(nameof(RCommandHeartbeatTimeout), RCommandHeartbeatTimeout.ToString()));
            } catch {
            }
            #endregion
            #region ServiceStatusCacheTimeout
            try {
                settings.Add(new Tuple<string, string>(nameof(ServiceStatusCacheTimeout), ServiceStatusCacheTimeout.ToString()));
            } catch {
            }
            #endregion
            #region ExposeMetadata
            try {
                settings.Add(new Tuple<string, string>(nameof(ExposeMetadata), ExposeMetadata.ToString()));
            } catch {
            }
            #endregion
            #region AllowSHA1HashAlgorithm
            try {
                settings.Add(new Tuple<string, string>(nameof(AllowSHA1HashAlgorithm), AllowSHA1HashAlgorithm.ToString()));
            } catch {
            }
            #endregion
            #region MaxIncomingHttpRequestSize
            try {
                // Added last; RequiredHttpResponseHeaders is not part of this list.
                settings.Add(new Tuple<string, string>(nameof(MaxIncomingHttpRequestSize), MaxIncomingHttpRequestSize.ToString()));
            } catch {
            }
            #endregion

            // The list is never null; it only lacks the entries whose getters threw.
            return settings;
        }
    }
}
