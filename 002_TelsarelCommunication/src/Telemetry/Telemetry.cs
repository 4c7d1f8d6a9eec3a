using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;
using Telsarel.Communication.Telemetry.Messages;
using Telsarel.Communication.Utils;
using Telsarel.Libraries.Dates;
using Telsarel.Libraries.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LogManager = Telsarel.Libraries.Logging.LogManager;

namespace Telsarel.Communication.Telemetry
{
    /// <summary>
    /// Module is going to record all the important data around the service behavior. The module should:
    /// 1. Have a constructor that will receive all the settings that are custom to the service.
    /// 2. Start method that will be called by a boot strapper. This will kick off the method “TelemetryLoop” on a separate thread and exit.
    /// 3. Start the telemetry loop and make sure it doesn’t exit.
    /// 4. The loop checks the state of telemetry and if disconnected form rcommand, will start listening and try to establish a connection.
    /// 5. Get all the important data out of app settings and send to rcommand on first connect.
    /// 6. BeginReceive for RCommand heartbeat messages, anticipating a heartbeat every n seconds.
    /// 7. The loop should send a heartbeat every n seconds. A BeginSend heartbeat.
    /// 8. Report Vitals is an interesting method that collectes a summary of events for health status.
    /// 
    /// When the service is shutdown boot strapper will handle the cleanup of the sockets.
    /// </summary>
    public class Telemetry
    {
        /// <summary>
        /// One lock guards the socket fields, the state and the queue setup. Many methods take it
        /// again from inside other locked methods, which works because Monitor locks are re-entrant
        /// on the same thread.
        /// </summary>
        private static object _sync = new object();

        internal const string TELEMETRY_CALL_CONTEXT_KEY = "TELEMETRY_CALL_CONTEXT";

        // Telemetry configuration. This is configured on a per service basis.
        internal static bool USE_TELEMETRY_APPENDER = Settings.UseTelemetryAppender;

        #region Transport properties

        private Socket _listener = null;
        private Socket _client = null;
        private TelemetryState _telemetryState;
        private Thread _telemetryThread;

        /// <summary>
        /// Socket.Poll takes microseconds, so the configured seconds are multiplied by 1,000,000; a
        /// setting of 60 gives 60,000,000 µs. Because this is int arithmetic, a setting above 2147
        /// seconds overflows.
        /// </summary>
        public int RCOMMAND_INCOMING_HEARTBEAT_TIMEOUT = (Settings.RCommandHeartbeatTimeout * 1000000);

        /// <summary>
        /// These are the single control characters U+0002, U+001C and U+0003, built from their hex
        /// codes.
        /// </summary>
        private readonly string STX = char.ConvertFromUtf32(Convert.ToInt32("02", 16));
        private readonly string FS = char.ConvertFromUtf32(Convert.ToInt32("1C", 16));
        private readonly string ETX = char.ConvertFromUtf32(Convert.ToInt32("03", 16));

        // CancellationTokenSource used to cancel
        // POSProxy threads when the connection to RCommand is closed.
        //
        CancellationTokenSource _socketDisconnect = new CancellationTokenSource();

        #endregion

        #region Telemetry Loop State Management

        // This constant limits the number of telemetry loop iterations
        // that will occur between checks to start a new RCommand socket connection.
        private const int THROTTLE_CHECK_CUTOFF = 10;

        // This constant establishes, under normal conditions,
        // a telemetry-loop iteration every 10 seconds.
        //
        private const int TELEMETRY_LOOP_ITERATION_FREQUENCY = 10000;

        // This constant establishes a throttled/lower
        // telemetry-loop iteration frequency; every 30 seconds.
        //
        private const int THROTTLED_TELEMETRY_LOOP_ITERATION_FREQUENCY = 30000;

        

        #endregion

        #region Telemetry Customization

        /*
         * The following constants define logic which is specific to the ETL's application logic.
         */

        private bool _appenderConfigured = false;

        // This is used with this class's Task implementation.
        // RCommand socket connection monitoring is done on
        // a TaskCreationOptions.LongRunning Task.
        //
        private TaskFactory _taskFactory;

        #endregion

        // Current state management for RCommand-telemetry connection.
        //
        public DateTime ServiceTimeStarted { get; set; }
        public string Address { get; set; }
        public string Port { get; set; }
        public string DataCenter { get; set; }
        public string StationName { get; set; }
        public string Key { get; set; }
        public int HeartbeatSeconds { get; set; }
        public int Build { get; set; }
        public string ServiceVersion { get; set; }
        private ConcurrentDictionary<Guid, Tuple<String, DateTime>> RequestGuids { get; set; }
        private ConcurrentDictionary<String, Tuple<int, Double>> RequestCounters { get; set; }
        private ConcurrentDictionary<String, Tuple<int, Double>> RequestCountersHistory { get; set; }        
        private ConcurrentDictionary<String, int> ErrorCounters { get; set; }        
        private ConcurrentDictionary<String, int> ErrorCountersHistory { get; set; }
        public int StatusReportInterval { get; set; }
        public static ConcurrentQueue<EventMessage> EventMessages { get; private set; }
        internal static bool Started { get; private set; }

        private static Telemetry _instance;
        /// <summary>
        /// This is a lazily created singleton. The lock makes sure only one Telemetry is ever
        /// built, even when the first calls come from several threads at once.
        /// </summary>
        public static Telemetry Instance
        {
            get
            {
                lock (_sync)
                {
                    if (_instance == null)
                    {
                        _instance = new Telemetry();
                    }
                    return _instance;
                }
            }
        }

        private Telemetry()
        {
            // This start time is stored in Pacific time, while the loop's own timestamps are
            // UtcNow. Keep that in mind when comparing the two.
            ServiceTimeStarted = DateTimeExtensions.ToPacific(DateTime.UtcNow);

            // Only used for request/performance metrics.
            RequestGuids = new ConcurrentDictionary<Guid, Tuple<String, DateTime>>();
            RequestCounters = new ConcurrentDictionary<String, Tuple<int, Double>>();
            RequestCountersHistory = new ConcurrentDictionary<String, Tuple<int, Double>>();
            ErrorCounters = new ConcurrentDictionary<String, int>();
            ErrorCountersHistory = new ConcurrentDictionary<String, int>();
            // Every task from this factory carries the _socketDisconnect token, so the
            // MonitorRCommand tasks can be cancelled through that source.
            _taskFactory = new TaskFactory(_socketDisconnect.Token);
        }

        public void Start()
        {

            SafeLogInfo("Telemetry.Start Begin");

            // ServiceVersion goes into the startup message, so Start refuses to run without it.
            // This check happens before the thread starts, so a failed Start never leaves a loop
            // running.
            if (string.IsNullOrWhiteSpace(this.ServiceVersion))
            {
                string m = "ServiceVersion property is required. This means it was not set in the code before calling Start.";
                SafeLogWarn(m);
                throw new InvalidOperationException(m);
            }

            _telemetryThread = new Thread(TelemetryLoop);
            _telemetryThread.Name = nameof(Telemetry) + "." + nameof(TelemetryLoop);
            _telemetryThread.IsBackground = true;
            SafeLogInfo("Starting the telemetry loop.");
            // The loop thread starts before EventMessages is created under the lock below. On the
            // first loop pass the state is still Starting, so the queue is not touched until
            // Connected. That only happens after a socket accept, and by then Start has normally
            // finished.
            _telemetryThread.Start();

            lock (_sync)
            {
                // EventMessages initialization.
                if (EventMessages == null)
                {
                    EventMessages = new ConcurrentQueue<EventMessage>();
                }

                // The _appenderConfigured flag stops a second Start call from attaching a second
                // appender, which would make log events go to telemetry twice.
                if (USE_TELEMETRY_APPENDER && !_appenderConfigured)
                {
                    // Telemetry appender configuration. This appender will inject Bayonet's log events into
                    // this module, thus allowing it to take advantage of the entire logger heirarchy.
                    SafeLogInfo("Injecting the Bayonet TelemetryAppender.");
                    var telemetryAppender = new TelemetryAppender();
                    ((Hierarchy)log4net.LogManager.GetRepository()).Root.AddAppender(telemetryAppender);
                    _appenderConfigured = true;
                }
                else
                {
                    SafeLogInfo("TelemetryAppender already configured.");
                }

                // Started is set under the same lock that creates the queue. Anything that checks
                // Started can then count on EventMessages being non-null.
                Started = true;
                
            }

            SafeLogInfo("Telemetry.Start End");

        }

        protected void TelemetryLoop()
        {
            // With DateTime.MinValue the first elapsed time is huge, so the first Connected pass
            // sends a heartbeat at once.
            DateTime lastHeartbeat = DateTime.MinValue;
            // MinValue here is the marker for "never sent". The condition below uses it to send
            // the configuration as soon as the first connection is made.
            DateTime lastStartupMessage = DateTime.MinValue;
            int telemetryLoopIterationsWithoutRCommandConnection = 0;
            try
            {
                while (true)
                {
                    // This is measured once per pass, before the lock, so heartbeat timing can
                    // only be as fine as the loop's sleep: 10 s, or 30 s when throttled.
                    double secondsSinceLastHeartBeat = (DateTime.UtcNow - lastHeartbeat).TotalSeconds;

                    try
                    {
                        // RCommand socket must be initialized and influenced by a single thread.
                        // Who knows which parts of the RCommand socket are !THREAD-SAFE;
                        // everything could be !THREAD-SAFE.
                        // Defensive now; ask questions later.
                        //
                        lock (_sync)
                        {
                            bool success = false;

                            switch (_telemetryState)
                            {
                                case TelemetryState.Starting:
                                    {
                                        // The logic here first configures a TcpListener
                                        //  by setting the local endpoint (IP/port) and binding the socket.
                                        //
                                        SafeLogInfo("Attempting to start the telemetry listener.");
                                        success = StartTelemetryListener();
                                        if (success)
                                        {
                                            // The counter only grows while the listener fails to
                                            // bind. After 11 failures in a row the loop drops to
                                            // the 30 s sleep.
                                            telemetryLoopIterationsWithoutRCommandConnection = 0;
                                            // Disconnected here means "listening, no client yet",
                                            // so the next pass goes into StartConnect.
                                            _telemetryState = TelemetryState.Disconnected;
                                        }
                                        else
                                        {
                                            telemetryLoopIterationsWithoutRCommandConnection++;
                                        }
                                    }
                                    break;
                                case TelemetryState.Connected:
                                    {
                                        // Being connected resets the throttle counter, so after a
                                        // later disconnect the loop goes back to the 10 s rhythm.
                                        telemetryLoopIterationsWithoutRCommandConnection = 0;
                                        if (secondsSinceLastHeartBeat >= HeartbeatSeconds)
                                        {
                                            success = SendHeartBeat();
                                            if (success)
                                            {
                                                lastHeartbeat = DateTime.UtcNow;
                                                SafeLogDebug("Heartbeat sent successfully.");
                                            }
                                            else
                                            {
                                                // If sending a heartbeat failed, assume that RCommand's WCF service
                                                // has recycled and tear down the socket connection.
                                                //
                                                SafeLogInfo("There was an error sending the heartbeat. See the log for more details.");
                                                // The break leaves the switch, so nothing more is
                                                // sent on this pass. The next pass goes to
                                                // StartConnect.
                                                _telemetryState = TelemetryState.Disconnected;
                                                break;
                                            }
                                        }

                                        // Try to send the configuration message every day.
                                        // Since RCommand maintains records of these messages, whereby it
                                        // doesn't record duplicate messages, we just re-send this
                                        // at reasonable intervals. This should ensure that RCommand
                                        // has configuration data should it need to restart/repopulate.
                                        //
                                        if ((DateTimeExtensions.ToPacific(DateTime.UtcNow).DayOfWeek == DayOfWeek.Monday
                                             && DateTimeExtensions.ToPacific(DateTime.UtcNow).Hour >= 12
                                             && DateTimeExtensions.ToPacific(lastStartupMessage) < DateTimeExtensions.ToPacific(DateTime.UtcNow).Date)
                                            || lastStartupMessage == DateTime.MinValue)
                                        {
                                            // This only queues two buffers on EventMessages. The
                                            // drain loop below sends them on this same pass.
                                            success = SendStartupMessage();
                                            if (success)
                                            {
                                                // The time is recorded before the queued buffers are
                                                // actually sent. If the drain fails, they stay
                                                // queued instead of being rebuilt.
                                                lastStartupMessage = DateTime.UtcNow;
                                                SafeLogInfo("Config details sent successfully.");
                                            }
                                            else
                                            {
                                                SafeLogWarn("There was an error sending config details. See the log for more details.");
                                                _telemetryState = TelemetryState.Disconnected;
                                                break;
                                            }
                                        }

                                        EventMessage eventMessage;
                                        // This drains the whole queue in one pass while holding
                                        // _sync. For the log types, LogWarn, LogError and LogFatal
                                        // are called again, which also bumps the error counters a
                                        // second time.
                                        while (EventMessages.TryDequeue(out eventMessage))
                                        {
                                            switch (eventMessage.Type)
                                            {
                                                case EventType.LogWarn:
                                                    success = LogWarn(eventMessage.Message, null);
                                                    break;
                                                case EventType.LogError:
                                                    success = LogError(eventMessage.Message, null);
                                                    break;
                                                case EventType.LogFatal:
                                                    success = LogFatal(eventMessage.Message, null);
                                                    break;
                                                case EventType.StartupMessageBayonetRuntimeSettings:
                                                    success = SendBuffer(eventMessage.Buffer);        
                                                    break;
                                                case EventType.StartupMessageApplicationSettings:
                                                    success = SendBuffer(eventMessage.Buffer);
                                                    break;
                                                // Unknown types leave success at whatever the last
                                                // send set it to, and the message is dropped without
                                                // being requeued.
                                                default:
                                                    break;
                                            }

                                            if (!success)
                                            {
                                                // A failed message goes back to the tail of the
                                                // queue, not the head, so order is not kept across
                                                // reconnects. The break leaves only the while loop,
                                                // and the state is already Disconnected.
                                                EventMessages.Enqueue(eventMessage);
                                                _telemetryState = TelemetryState.Disconnected;
                                                break;
                                            }
                                        }


                                    }
                                    break;
                                case TelemetryState.Disconnected:
                                    StartConnect();
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        SafeLogWarn("An error was raised during a telemetry operation.", ex);
                    }

                    // At the end of each iteration, sleep.
                    //
                    SafeLogInfo("Completed iteration of TelemetryLoop.");
                    SafeLogInfo("Going to sleep between iterations.");

                    // If RCommand has not been connected for an indefinite number of TelemetryLoop
                    // iterations, then make the loop less frequently.
                    if (telemetryLoopIterationsWithoutRCommandConnection > THROTTLE_CHECK_CUTOFF)
                    {
                        SafeLogInfo("Because of a number of consecutive iterations (" + telemetryLoopIterationsWithoutRCommandConnection + 
                                    ") without an RCommand connection, telemetry will throttle its check frequency to " + 
                                    THROTTLED_TELEMETRY_LOOP_ITERATION_FREQUENCY + " milliseconds.");
                        // This sleep runs outside the lock, so other threads can send and record
                        // events between passes.
                        Thread.Sleep(THROTTLED_TELEMETRY_LOOP_ITERATION_FREQUENCY);
                    }
                    else
                    {
                        Thread.Sleep(TELEMETRY_LOOP_ITERATION_FREQUENCY);
                    }
                    
                }
            }
            finally
            {
                SafeLogInfo("Leaving TelemetryLoop thread.");
            }
        }

        private bool StartTelemetryListener()
        {

            SafeLogInfo("Entering StartTelemetryListener");
            try
            {
                // Used to be RCommand's IP address and port, but now
                // this is wired up to be the ETL's address/port.
                _listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Address must be a literal IP and Port a decimal number. A bad value throws here
                // and the method returns false, so the loop stays in Starting and keeps retrying.
                _listener.Bind(new IPEndPoint(IPAddress.Parse(Address), int.Parse(Port)));
                // A backlog of 1 is enough because only one console connection is served at a
                // time.
                _listener.Listen(1);
                return true;
            }
            catch (Exception ex)
            {
                SafeLogWarn("There was an error setting up the telemetry listener.", ex);
                return false;
            }
            finally
            {
                SafeLogInfo("Leaving StartTelemetryListener");
            }
        }

        private void StartConnect()
        {
            SafeLogInfo("Starting StartConnect");
            lock (_sync)
            {
                try
                {
                    if (_telemetryState != TelemetryState.Connected)
                    {
                        // check if client handle already open, if it is, close it
                        if (_client != null && _client.Connected)
                        {
                            try
                            {
                                SafeLogInfo("The existing client is already opened. Will attempt to close it.");
                                CloseClientSocket(_client);
                            }
                            catch (Exception ex)
                            {
                                SafeLogInfo("It seems that the existing client is already opened. However, our attempt to close it failed.", ex);
                            }
                        }

                        // Call BeginAccept to accept connections from clients
                        // You can think of BeginAccept as polling for incoming connections - the caller (listener) waits for incoming 
                        // connections from socket clients. When a connection does occur, BeginAccept accepts the connection and notifies
                        // the main thread to create a new background thread to service the request.
                        //
                        // Asynchronous programming is trickier to implement, but unless you need only one connection
                        //  you should stick with it. You want to avoid having to spin up a thread every time you want
                        //  to do something in parallel. See Accept_Connection method below.
                        // From: http://stackoverflow.com/questions/644949/why-should-you-use-beginaccept-instead-of-accept
                        SafeLogDebug("Calling BeginAccept");
                        // Accept_Connection is passed the listener through AsyncState.
                        IAsyncResult ar = _listener.BeginAccept(new AsyncCallback(Accept_Connection), _listener);
                        SafeLogInfo("Launched BeginAccept successfully.");
                        // This blocks the loop thread, while it holds _sync, until a client
                        // connects. The wait handle is signalled once the accept completes. The
                        // callback also takes _sync, which it can get either because it runs on
                        // the same thread or because it waits until this lock is released.
                        ar.AsyncWaitHandle.WaitOne();
                        SafeLogInfo("Accept_Connection completed.");                       
                    }
                    else
                    {
                        SafeLogWarn("An attempt is being made to start a telemetry connection, but the telemetry state is reporting that telemetry is currently connected.");
                    }
                }
                catch (Exception e)
                {
                    SafeLogWarn("There was a problem accepting a connection on the Telemetry listener.", e);
                }
            }
        }

        private void Accept_Connection(IAsyncResult ar)
        {
            // Retrieve the socket from the state object
            lock (_sync)
            {
                SafeLogInfo("Accept_Connection Begin");
                try
                {
                    Socket listener = (Socket)ar.AsyncState;
                    // EndAccept throws if the listener was closed. The catch keeps the state at
                    // Disconnected, so the loop tries again.
                    _client = listener.EndAccept(ar);

                    // Kick off a long-running task to monitor the RCommand socket connection.
                    // This replaces the use of sockets directly in this class.
                    // Promise it will handle cancellation and recreation of threads.
                    //
                    _taskFactory.StartNew(() =>
                    {
                        // The task reads _client when it runs, not when it is created. If _client
                        // is replaced before then, this task watches the newer socket.
                        Socket socket = _client;
                        MonitorRCommand(socket);
                    }, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach);

                    SafeLogInfo("Connected to rcommand successfully.");

                    // The state changes only after the monitor task has been scheduled. A failure
                    // before this point leaves the module Disconnected.
                    _telemetryState = TelemetryState.Connected;

                }
                catch (Exception e)
                {
                    SafeLogWarn("There was an error in Telemetry Accept_Connection.", e);
                    _telemetryState = TelemetryState.Disconnected;
                }
                SafeLogInfo("Accept_Connection End");
            }
        }

        private void MonitorRCommand(Socket socket)
        {
            Action handleSafeDisconnect = () =>
            {
                lock (_sync)
                {
                    try
                    {
                        // There was a case where rcommand was reporting an interrupted system call
                        // exception. Perhaps this is because the _client handle has already been nulled
                        // out by the time we get here. A quick check to see if _client is equal
                        // to this socket fixes the issue.
                        if (_client == socket)
                        {
                            CloseClientSocket(socket);
                        }
                        else
                        {
                            try
                            {
                                // Close(1) waits at most one second to send any queued data before
                                // it closes.
                                socket.Close(1);
                            }
                            catch (SocketException ex)
                            {
                                SafeLogInfo("There was a problem shutting down the socket.");
                                SafeLogInfo($"Shutdown exception: {LogFormatter.ToLog(ex)}");
                            }
                            catch (ObjectDisposedException ex)
                            {
                                // Discovered this to be possible in testing.
                                // Assigning to ex as code analysis rules indicate we should always assign in a catch statement.
                                SafeLogInfo("The client has already been shutdown.");
                            }
                            catch (Exception ex)
                            {
                                SafeLogInfo("An error was encountered attempting to close the socket.", ex);
                            }
                        }
                    } 
                    catch (Exception e)
                        {
                        SafeLogInfo("An error occurred in handleSafeDisconnect disconnect. Ignoring the error and continuing.", e);
                    }
                }
            };

            try
            {
                while (true)
                {
                    // The one-second sleep plus the Poll timeout set how long a silent console is
                    // tolerated. For example, a 60 s setting allows about 61 s between reads.
                    Thread.Sleep(1000);

                    // SelectRead is true for data, for a closed connection or for a reset. Which
                    // of these it is gets checked through Connected and Available below.
                    if (socket.Poll(RCOMMAND_INCOMING_HEARTBEAT_TIMEOUT, SelectMode.SelectRead))
                    {
                        byte[] bytes;
                        if(socket.Connected)
                        {
                            int avail = socket.Available;
                            // Zero bytes available after a readable poll usually means the peer
                            // has closed. The loop keeps polling rather than ending, and a closed
                            // socket shows up later as an exception or a timeout.
                            if (avail <= 0)
                            {
                                // drop through to Poll which should return true, as we have a connection
                                continue;
                            }

                            bytes = new byte[avail];
                            // Received bytes are only logged, never interpreted. Any incoming
                            // traffic counts as proof that the console is alive.
                            socket.Receive(bytes);
                        }
                        else
                        {
                            // Returning here ends the monitor task without calling
                            // handleSafeDisconnect, so the loop's state is left as it was.
                            return;
                        }

                        try
                        {
                            // Not going to spend too much time experimenting with rcommand.
                            // Today, rcommand doesn't send any heartbeat or any messages to the
                            // telemetry module.
                            SafeLogInfo($"{bytes.Length} Bytes received from rcommand: {Encoding.ASCII.GetString(bytes)}");
                        }
                        catch (Exception ex)
                        {
                            SafeLogInfo("Failure rendering bytes from rcommand.", ex);
                        }
                    }
                    else
                    {
                        try
                        {
                            // Might or might not have lost connection, but we're going to bring it down
                            // and enforce our own steady-state heartbeat by forcing a close. The
                            // ETL agent will just start back up anyway so we have to support it.

                            SafeLogInfo("RCommand did not send a heartbeat or the heartbeat was not received. " +
                                            "Assuming the socket connection to RCommand is bad. Will disconnect this connection.");

                            // After closing, the next Poll on this socket throws
                            // ObjectDisposedException. That exception is caught by the outer
                            // catch, which ends the task.
                            handleSafeDisconnect();
                        }
                        catch (ObjectDisposedException ex)
                        {
                            // Discovered this to be possible in testing.
                            // Assigning to ex as code analysis rules indicate we should always assign in a catch statement.
                            SafeLogInfo("The client has already been shutdown.");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Treat as a fatal error
                SafeLogInfo("Error attempting to read heartbeats from rcommand.", e);
                // The outer catch is what ends the monitor loop. Every exit that is not a return
                // goes through a disconnect first.
                handleSafeDisconnect();
            }
        }

        private bool SendHeartBeat()
        {
            SafeLogInfo("Entering SendHeartBeat");
            try
            {
                using (var buffer = new TelemetryBuffer())
                {
                    buffer.StartTimeStamp = this.ServiceTimeStarted;
                    buffer.DataCenter = this.DataCenter;
                    buffer.StationName = this.StationName;
                    buffer.MachineName = Environment.MachineName;
                    // Heartbeats do not go through SendBuffer, so they skip its DataCenter,
                    // StationName and Key checks and are sent with whatever those fields hold.
                    buffer.TelemetryKey = TelemetryKey.Value("Heartbeat");
                    buffer.AlertType = TelemetryKey.Value("NotUsed");
                    // Build is the CLR runtime build from Environment.Version, not the Build
                    // property of this class.
                    buffer.Build = Environment.Version.Build;


                    // The buffer is disposed after Send returns. Send has already encoded the
                    // string into bytes, so an asynchronous send does not depend on the buffer.
                    return Send(buffer.ToString());


                }


            }
            catch (Exception e)
            {
                SafeLogInfo("There was an error on SendHeartbeat", e);
                return false;
            }
            finally
            {
                SafeLogInfo("Leaving SendHeartBeat");
            }

        }

        
        protected bool SendBuffer(TelemetryBuffer buffer)
        {
            SafeLogInfo("SendBuffer Begin");
            try
            {
                lock (_sync)
                {
                    if (buffer == null)
                    {
                        throw new ArgumentNullException(nameof(buffer));
                    }

                    try
                    {
                        if (_telemetryState == TelemetryState.Connected)
                        {
                            // Buffers are only sent when both identity fields are set. Otherwise
                            // false is returned, and a queued message is then requeued and causes
                            // a disconnect.
                            if (!string.IsNullOrWhiteSpace(DataCenter) &&
                                !string.IsNullOrWhiteSpace(StationName))
                            {
                                buffer.DataCenter = this.DataCenter;
                                buffer.StationName = this.StationName;
                                buffer.MachineName = Environment.MachineName;
                                // The order of these two lines matters. The alert type the caller
                                // set moves into TelemetryKey, and AlertType is then overwritten
                                // with the numeric Key. A zero alert type becomes the "NotUsed"
                                // value.
                                buffer.TelemetryKey = buffer.AlertType == 0 ? TelemetryKey.Value("NotUsed") : buffer.AlertType;
                                // Key must parse as an int. If it does not, the exception is
                                // caught below and the send reports false.
                                buffer.AlertType = int.Parse(this.Key);
                                buffer.Build = Environment.Version.Build;

                                // True only means BeginSend was started. A delivery failure shows
                                // up later in Message_Sent.
                                if (Send(buffer.ToString()))
                                {
                                    SafeLogInfo("Sending the buffer to RCommand started asynchronously.");
                                    return true;
                                }
                                else
                                {

                                    SafeLogInfo("Failed to send buffer to RCommand. See the log for more details.");
                                    return false;
                                }
                            }
                            else
                            {
                                SafeLogInfo("Failed to send buffer to RCommand. DataCenter or StationName are null or empty.");
                                return false;
                            }
                        }
                        else
                        {
                            SafeLogInfo("Failed to send buffer to RCommand. Telemetry is not connected.");
                            return false;
                        }

                    }
                    catch (Exception ex)
                    {
                        SafeLogInfo("Error in SendBuffer.", ex);
                        return false;
                    }
                }
            }
            finally
            {
                SafeLogInfo("SendBuffer End");
            }

        }

        internal bool Send(string data)
        {
            SafeLogInfo("Telemetry.Send Begin");

            lock (_sync)
            {
                var socket = _client;
                try
                {
                    if (_telemetryState == TelemetryState.Connected)
                    {
                        var messageBytes = Encoding.UTF8.GetBytes(data);
                        // The socket is passed as AsyncState so that Message_Sent ends the send on
                        // the same socket, even if _client has been replaced since.
                        socket.BeginSend(messageBytes, 0, messageBytes.Length, SocketFlags.None, new AsyncCallback(Message_Sent), socket);
                        return true;
                    }
                    else
                    {
                        SafeLogInfo("Unable to send to RCommand as telemetry is not currently connected.");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    SafeLogInfo("Telemetry BeginSend failed.", ex);
                    // A failed BeginSend closes the socket, which sets the state to Disconnected.
                    CloseClientSocket(socket);
                    return false;
                }
                finally
                {
                    SafeLogInfo("Telemetry.Send End");
                }
            }
        }

        private void Message_Sent(IAsyncResult ar)
        {
            Socket socket = null;
            SafeLogInfo("Telemetry Message_Sent Begin");

            // If socket is no longer connected, that's ok..just exit
            lock (_sync)
            {
                try
                {
                    socket = (Socket)ar.AsyncState;
                    // EndSend throws for a send that failed after it was started, and for a socket
                    // that was already closed.
                    socket.EndSend(ar);
                }
                catch (Exception ex)
                {
                    SafeLogInfo("There was an error sending a message to RCommand.", ex);
                    if (socket != null)
                    {
                        // The message didn't send. Arguably, we're about to get disposed by the WCF communications service.
                        if (_telemetryState == TelemetryState.Connected)
                        {
                            CloseClientSocket(socket);
                        }
                    }
                }
                finally
                {
                    SafeLogInfo("Telemetry Message_Sent End");
                }
            }
        }

        private bool SendStartupMessage()
        {
            SafeLogInfo("SendStartupMessage: Start");

            try
            {
                // Add the app settings
                var allAppSettings = ConfigurationManager.AppSettings;
                // This takes a snapshot of every appSettings key and value, and all of them are
                // sent to the console.
                var appSettings = allAppSettings.AllKeys
                    .Select((key) => new Tuple<string, string>(key, allAppSettings[key]))
                    .ToList();

                var bayonetRuntimeSettings = Settings.GetAllSettings().ToList();

                var startupMessageDto = new StartupMessage
                {
                    ServerName = System.Environment.MachineName,
                    ServiceName = this.StationName,
                    ServiceVersion = this.ServiceVersion,
                    ApplicationStartTime = DateTime.UtcNow.ToPacific(),
                    ApplicationSettings = appSettings,
                    BayonetRuntimeSettings = bayonetRuntimeSettings,
                    BayonetVersion = "2.0.1060.609"
                };

                using (var buffer = new TelemetryBuffer())
                {
                    // This value is later moved into TelemetryKey by SendBuffer, and AlertType
                    // becomes the numeric Key.
                    buffer.AlertType = TelemetryKey.Value("Configuration");

                    // Key must parse as an int. If it does not, this method returns false and the
                    // loop disconnects.
                    buffer.ConfigKey = int.Parse(this.Key);
                    buffer.ConfigType = "Item";
                    // Sort keys 501 and 502 tell the two configuration items apart: runtime
                    // settings and application settings.
                    buffer.ConfigSortKey = 501;
                    buffer.ConfigDetail = startupMessageDto.ToString(includeBayonetRuntimeSettings: true, includeApplicationSettings: false);
                    SafeLogInfo(string.Format("SendStartupMessage: Enqueuing Bayonet runtime settings startup message. ConfigDetail length={0}", buffer.ConfigDetail?.Length ?? 0));

                    // The buffer is put on the queue inside a using block, so it is disposed
                    // before the drain loop sends it. SendBuffer then works on a disposed
                    // TelemetryBuffer.
                    EventMessages.Enqueue(new EventMessage { Type = EventType.StartupMessageBayonetRuntimeSettings, Buffer = buffer });
                }

                using (var buffer = new TelemetryBuffer())
                {
                    buffer.AlertType = TelemetryKey.Value("Configuration");

                    buffer.ConfigKey = int.Parse(this.Key);
                    buffer.ConfigType = "Item";
                    buffer.ConfigSortKey = 502;
                    buffer.ConfigDetail = startupMessageDto.ToString(includeBayonetRuntimeSettings: false, includeApplicationSettings: true);
                    SafeLogInfo(string.Format("SendStartupMessage: Enqueuing application settings startup message. ConfigDetail length={0}", buffer.ConfigDetail?.Length ?? 0));

                    EventMessages.Enqueue(new EventMessage { Type = EventType.StartupMessageApplicationSettings, Buffer = buffer });
                }
                 

                return true;
            }
            catch (Exception ex)
            {
                SafeLogWarn("There was an error on SendStartupMessage", ex);
                return false;
            }
            finally
            {
                SafeLogInfo("SendStartupMessage: End");
            }
        }

        public void ReportVitals(HealthStatus healthStatus, string reason = null)
        {
            SafeLogInfo("ReportVitals Start");

            // UpdateVitals events are accepted by RecordEvent but never sent. This call only
            // produces log lines.
            var eventMessage = new EventMessage
            {
                Type = EventType.UpdateVitals,
                Message = healthStatus.ToString(),
                Detail = reason
            };

            RecordEvent(eventMessage);

            SafeLogInfo("ReportVitals End");
        }

        public bool LogFatal(string message, Exception e = null)
        {
            SafeLogInfo("LogFatal Start");
            try
            {
                var eventMessage = new EventMessage
                {
                    Type = EventType.LogFatal,
                    Message = message,
                    Ex = e
                };
                // The counters go up even when the event cannot be sent, so they count calls, not
                // deliveries.
                IncrementErrorCount(ErrorType.Fatal);
                var success = RecordEvent(eventMessage);
                return success;
            }
            catch (Exception ex)
            {
                SafeLogInfo("An error occurred trying to log a fatal message to telemetry.", ex);
                return false;
            }
            finally
            {
                SafeLogInfo("LogFatal End");
            }
        }

        public bool LogError(string message, Exception e = null)
        {
            SafeLogInfo("LogError Start");
            try
            {
                var eventMessage = new EventMessage
                {
                    Type = EventType.LogError,
                    Message = message,
                    Ex = e
                };
                IncrementErrorCount(ErrorType.Error);
                var success = RecordEvent(eventMessage);
                return success;
            }
            catch (Exception ex)
            {
                SafeLogInfo("An error occurred trying to log an error level message to telemetry.", ex);
                return false;
            }
            finally
            {
                SafeLogInfo("LogError End");
            }
        }

        public bool LogWarn(string message, Exception e = null)
        {
            SafeLogInfo("LogWarn Start");
            try
            {
                var eventMessage = new EventMessage
                {
                    Type = EventType.LogWarn,
                    Message = message,
                    Ex = e
                };
                IncrementErrorCount(ErrorType.Warn);
                var success = RecordEvent(eventMessage);
                return success;
            }
            catch (Exception ex)
            {
                SafeLogInfo("An error occurred trying to log a warn level message to telemetry.", ex);
                return false;
            }
            finally
            {
                SafeLogInfo("LogWarn End");
            }
        }

        public bool RecordEvent(EventMessage message)
        {
            SafeLogInfo("RecordEvent Start");
            try
            {

                lock (_sync)
                {
                    // Events are only turned into buffers while Connected. Otherwise false is
                    // returned and the event is not queued, so it is lost.
                    if (_telemetryState == TelemetryState.Connected)
                    {
                        switch (message.Type)
                        {
                            case EventType.LogFatal:
                                TelemetryBuffer fatalBuffer = new TelemetryBuffer
                                {
                                    AlertType = TelemetryKey.Value("Error"),
                                    PrimaryError = 0,
                                    LongError = System.Uri.EscapeUriString($"FATAL: {message.Message}")
                                };
                                return SendBuffer(fatalBuffer);
                            case EventType.LogError:
                                TelemetryBuffer errorBuffer = new TelemetryBuffer
                                {
                                    AlertType = TelemetryKey.Value("Error"),
                                    PrimaryError = 0,
                                    LongError = System.Uri.EscapeUriString($"ERROR: {message.Message}")
                                };
                                return SendBuffer(errorBuffer);
                            case EventType.LogWarn:
                                TelemetryBuffer warningBuffer = new TelemetryBuffer
                                {
                                    AlertType = TelemetryKey.Value("Warning"),
                                    PrimaryError = 0,
                                    LongError = System.Uri.EscapeUriString(message.Message)
                                };                                
                                return SendBuffer(warningBuffer);
                            case EventType.UpdateConnections:
                                // Don't need to send connections to RCommand as RCommand can calculate this
                                // in PVT.
                                return true;
                            case EventType.UpdateVitals:
                                // The ETL vitals are primarily driven by error/warn counts,
                                // which can be appended to the heartbeat, so we're going to
                                // ignore this and just put errors/warns in the heartbeat.
                                return true;
                            default:
                                SafeLogInfo("Encountered an unknown message type. Will not send this message.");
                                return false;
                        }
                    }
                    else
                    {
                        SafeLogInfo("Telemetry is not connected. Unable to write this message to telemetry. Message: " + (message?.Message ?? "{null}"));
                        return false;
                    }
                }
            }
            finally
            {
                SafeLogInfo("RecordEvent End");
            }
        }

        protected void IncrementErrorCount(ErrorType errorType)
        {
            SafeLogInfo("IncrementErrorCount Begin");

            int errorCount;
            // Increment error counters - records total number of error types since start or today.
            if (ErrorCounters.TryGetValue(errorType.ToString(), out errorCount))
            {
                // This read-then-compare update can lose an increment when two threads race. A
                // lost increment is logged and not retried.
                if (!ErrorCounters.TryUpdate(errorType.ToString(), errorCount + 1, errorCount))
                {
                    SafeLogInfo("IncrementErrorCount: ErrorCounters.TryUpdate failed: errorType = " + errorType.ToString() + ", errorCount = " + errorCount.ToString());
                }
            }
            else
            {
                // Plain assignment can overwrite a value that another thread added at the same
                // moment, so the first counts can come up short under contention.
                ErrorCounters[errorType.ToString()] = 1;
            }

            // Increment history error counters - this one records total number of error types for today.
            if (ErrorCountersHistory.TryGetValue(errorType.ToString(), out errorCount))
            {
                if (!ErrorCountersHistory.TryUpdate(errorType.ToString(), errorCount + 1, errorCount))
                {
                    SafeLogInfo("IncrementErrorCount: ErrorCountersHistory.TryUpdate failed: errorType = " + errorType.ToString() + ", errorCount = " + errorCount.ToString());
                }
            }
            else
            {
                ErrorCountersHistory[errorType.ToString()] = 1;
            }

            SafeLogInfo("IncrementErrorCount End");
        }

        // Outputs requestGuid used to toggle begin/end for performance monitoring.
        //
        // StartTime always is UtcNow.
        // RequestGuid always is an actual GUID.
        //
        public Guid LogRequestStart(string requestType = null, DateTime? dateTime = null, Guid? requestGuid = null)
        {
            try
            {
                SafeLogInfo("LogRequestStart Begin");

                // RequestType always is the current method name.
                if (string.IsNullOrWhiteSpace(requestType))
                {
                    // StackFrame(1) is the caller of LogRequestStart. Inlining can change which
                    // method shows up there.
                    var stack = new StackFrame(1);
                    var method = stack.GetMethod();
                    requestType = method.DeclaringType?.ToString() + "." + method.Name;
                }

                // StartTime always is UtcNow.
                if (!dateTime.HasValue)
                {
                    dateTime = DateTime.UtcNow;
                }

                // RequestGuid always is an actual GUID.
                if (!requestGuid.HasValue)
                {
                    requestGuid = Guid.NewGuid();
                }

                // Record mapping between request guid and request type and time.
                if (!RequestGuids.TryAdd(requestGuid.Value, new Tuple<string, DateTime>(requestType, dateTime.Value)))
                {
                    SafeLogInfo("LogRequestStart: RequestGuids.TryAdd failed: requestGuid = " + requestGuid.ToString());
                }

                return requestGuid.Value;

            }
            finally
            {
                SafeLogInfo("LogRequestStart End");
            }
        }

        public void LogRequestEnd(Guid requestGuid)
        {
            try
            {
                SafeLogInfo("LogRequestEnd Begin");

                // We may have skipped the LogRequestStart accidentally...
                //
                Tuple<String, DateTime> requestInfo;
                // An unknown or already ended GUID is ignored, so calling LogRequestEnd twice
                // counts the request only once.
                if (RequestGuids.TryGetValue(requestGuid, out requestInfo))
                {
                    int requestTotalCount;
                    Double requestTotalLatency;

                    Tuple<int, Double> requestCounters;
                    if (RequestCounters.TryGetValue(requestInfo.Item1, out requestCounters)) 
                    {
                        requestTotalCount = requestCounters.Item1 + 1;
                        // Latency is a running sum in milliseconds. For example, two calls of 120
                        // ms and 80 ms give (2, 200.0), so the average is the sum divided by the
                        // count.
                        requestTotalLatency = requestCounters.Item2 + (DateTime.UtcNow - requestInfo.Item2).TotalMilliseconds;
                        if (!RequestCounters.TryUpdate(requestInfo.Item1, new Tuple<int, Double>(requestTotalCount, requestTotalLatency), requestCounters))
                        {
                            SafeLogInfo("LogRequestEnd: RequestCounters.TryUpdate failed: requestTotalCount = " + requestTotalCount.ToString() + ", requestTotalLatency = " + requestTotalLatency.ToString());
                        }
                    }
                    else
                    {
                        requestTotalCount = 1;
                        requestTotalLatency = (DateTime.UtcNow - requestInfo.Item2).TotalMilliseconds;
                        RequestCounters[requestInfo.Item1] = new Tuple<int, Double>(requestTotalCount, requestTotalLatency);
                    }

                    Tuple<int, Double> requestCountersHistory;
                    if (RequestCountersHistory.TryGetValue(requestInfo.Item1, out requestCountersHistory))
                    {
                        requestTotalCount = requestCountersHistory.Item1 + 1;
                        // The time is read again here, so the history total can differ by a few
                        // microseconds from the figure above.
                        requestTotalLatency = requestCountersHistory.Item2 + (DateTime.UtcNow - requestInfo.Item2).TotalMilliseconds;
                        if (!RequestCountersHistory.TryUpdate(requestInfo.Item1, new Tuple<int, Double>(requestTotalCount, requestTotalLatency), requestCountersHistory)) 
                        {
                            SafeLogInfo("LogRequestEnd: RequestCountersHistory.TryUpdate failed: requestTotalCount = " + requestTotalCount.ToString() + ", requestTotalLatency = " + requestTotalLatency.ToString());
                        }
                    }
                    else
                    {
                        requestTotalCount = 1;
                        requestTotalLatency = (DateTime.UtcNow - requestInfo.Item2).TotalMilliseconds;
                        RequestCountersHistory[requestInfo.Item1] = new Tuple<int, Double>(requestTotalCount, requestTotalLatency);
                    }

                    Tuple<string, DateTime> dummy;
                    // The entry is removed last. Until then, a second LogRequestEnd on another
                    // thread could count the same request twice.
                    if (!RequestGuids.TryRemove(requestGuid, out dummy))
                    {
                        SafeLogInfo("LogRequestEnd: RequestGuids.TryRemove failed: requestGuid = " + requestGuid.ToString());
                    }
                }

            }
            finally
            {
                SafeLogInfo("LogRequestEnd End");
            }
        }

        #region Utility methods

        private void CloseClientSocket(Socket client)
        {
            SafeLogInfo("Entering CloseClientSocket");
            try
            {
                lock (_sync)
                {
                    try
                    {
                        // The state is set to Disconnected before the socket is touched, so it is
                        // set even if Shutdown or Close throws.
                        _telemetryState = TelemetryState.Disconnected;
                        SafeLogInfo("Shutting down the _client socket.");
                        // Shutdown is only called on a socket that is still connected, because
                        // calling it on an unconnected socket throws.
                        if(client.Connected)
                        {
                            client.Shutdown(SocketShutdown.Both);
                        }
                        SafeLogInfo("Closing the _client socket.");
                        client.Close();
                    }
                    catch (ObjectDisposedException ex)
                    {
                        //we don't care if the socket has been closed, and does not need to be closed again
                        SafeLogInfo("This socket has already been closed and disposed.");
                    }
                    catch (Exception e)
                    {
                        SafeLogWarn("There was an error attempting to close the Telemetry client socket. Will continue.", e);
                    }
                }
            }
            finally
            {
                SafeLogInfo("Leaving CloseClientSocket");
            }

        }


        // Ensure we can log to telemetry when the telemetry loop log level is set to DEBUG.
        // The Bayonet telemetry appender treats any Telemetry.cs log message to be telemetry
        // related and not associated with reflecting the operational behavior of the host component.
        // See: TelemetryAppender.DoAppend
        //
        /// <summary>
        /// Use this logger method within the context of the Telemetry class to ensure
        /// that logging occurs with differentiation between telemetry logging and operational logging.
        /// </summary>
        internal static void SafeLogDebug(string message, Exception e = null)
        {
            try
            {
                // I want this method call to retain the signature of the original method caller.
                //
                var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

                if (log.IsDebugEnabled)
                {
                    // The flag is placed in the logical call context, so the TelemetryAppender can
                    // recognise these events as the module's own logging. The finally clears it so
                    // that other log calls on this thread are not marked.
                    CallContext.LogicalSetData(TELEMETRY_CALL_CONTEXT_KEY, true);
                    if (e == null)
                    {
                        log.Debug(message);
                    }
                    else
                    {
                        log.Debug(message, e);
                    }
                }
            }
            finally
            {
                // The flag is cleared even when debug is disabled and was never set, which does no
                // harm.
                CallContext.LogicalSetData(TELEMETRY_CALL_CONTEXT_KEY, null);
            }
            
        }

        /// <summary>
        /// Use this logger method within the context of the Telemetry class to ensure
        /// that logging occurs with differentiation between telemetry logging and operational logging.
        /// </summary>
        internal static void SafeLogInfo(string message, Exception e = null)
        {
            try
            {
                // I want this method call to retain the signature of the original method caller.
                //
                var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

                CallContext.LogicalSetData(TELEMETRY_CALL_CONTEXT_KEY, true);
                if (e == null)
                {
                    log.Info(message);
                }
                else
                {
                    log.Info(message, e);
                }
            }
            finally
            {
                CallContext.LogicalSetData(TELEMETRY_CALL_CONTEXT_KEY, null);
            }

        }

        /// <summary>
        /// Use this logger method within the context of the Telemetry class to ensure
        /// that logging occurs with differentiation between telemetry logging and operational logging.
        /// </summary>
        internal static void SafeLogWarn(string message, Exception e = null)
        {
            try
            {
                // I want this method call to retain the signature of the original method caller.
                //
                var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

                CallContext.LogicalSetData(TELEMETRY_CALL_CONTEXT_KEY, true);
                if (e == null)
                {
                    log.Warn(message);
                }
                else
                {
                    log.Warn(message, e);
                }
            }
            finally
            {
                CallContext.LogicalSetData(TELEMETRY_CALL_CONTEXT_KEY, null);
            }

        }

        /// <summary>
        /// Use this logger method within the context of the Telemetry class to ensure
        /// that logging occurs with differentiation between telemetry logging and operational logging.
        /// </summary>
        internal static void SafeLogError(string message, Exception e = null)
        {
            try
            {
                // I want this method call to retain the signature of the original method caller.
                //
                var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

                CallContext.LogicalSetData(TELEMETRY_CALL_CONTEXT_KEY, true);
                if (e == null)
                {
                    log.Error(message);
                }
                else
                {
                    log.Error(message, e);
                }
            }
            finally
            {
                CallContext.LogicalSetData(TELEMETRY_CALL_CONTEXT_KEY, null);
            }

        }

        /// <summary>
        /// Use this logger method within the context of the Telemetry class to ensure
        /// that logging occurs with differentiation between telemetry logging and operational logging.
        /// </summary>
        internal static void SafeLogFatal(string message, Exception e)
        {
            try
            {
                // I want this method call to retain the signature of the original method caller.
                //
                var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

                CallContext.LogicalSetData(TELEMETRY_CALL_CONTEXT_KEY, true);
                if (e == null)
                {
                    log.Fatal(message);
                }
                else
                {
                    log.Fatal(message, e);
                }
            }
            finally
            {
                CallContext.LogicalSetData(TELEMETRY_CALL_CONTEXT_KEY, null);
            }

        }

        #endregion
    }
}
