/*
 * Localhost TCP server that handles one ETX-framed request per connection on a dedicated
 * background thread. Open creates a listener bound to the loopback address and starts the thread;
 * the thread starts listening and accepts clients one at a time. Each request is read with
 * TcpHelpers, passed to the supplied handler, and any non-null reply is sent back before the
 * connection is closed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Telsarel.Libraries.Logging;

namespace Telsarel.Services.Welbetor.Libraries.Tcp.Loopback
{
    public class ServerListener : IServerListener
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly int _port;
        private readonly int _readTimeout;
        private readonly Thread _listenerThread;
        private readonly RequestHandler _requestHandler;
        private TcpListener _listener;

        /// <summary>
        /// The handler takes the request text with its ETX removed and returns the reply text, or
        /// null to send nothing.
        /// </summary>
        public ServerListener(RequestHandler requestHandler, int port, int readTimeout = TcpHelpers.READ_TIMEOUT_DEFAULT)
        {
            _port = port;
            _requestHandler = requestHandler;
            _readTimeout = readTimeout;
            // The thread is created here but started only by Open. A Thread can be started once,
            // so only one Open call can start it.
            _listenerThread = new Thread(ListenLoop);
            // A background thread doesn't keep the process alive after the foreground threads
            // finish.
            _listenerThread.IsBackground = true;
            _listenerThread.Name = "Launcher.ListenerLoop";
        }

        public void Open()
        {
            Logger.Info("Begin.");
            try
            {
                // Binding to IPAddress.Loopback means only connections from the same machine can
                // reach the port.
                _listener = new TcpListener(IPAddress.Loopback, _port);
                _listenerThread.Start();
            }
            catch (Exception e)
            {
                Logger.Warn("An error occurred while opening the listener. Exception: {0}", e);
                throw;
            }
            finally
            {
                Logger.Info("End.");
            }
        }

        private void ListenLoop()
        {
            Logger.Info("Begin.");
            try
            {
                // Listening begins on the worker thread, after Open has returned.
                _listener.Start();
                while (true)
                {
                    // Blocks until a client connects. Requests are served one after another, so a
                    // slow handler delays every later client.
                    TcpClient tcpClient = _listener.AcceptTcpClient();
                    NetworkStream networkStream = tcpClient.GetStream();

                    // Waits up to the read timeout for the ETX, then returns the text before it.
                    string read = TcpHelpers.ReadCompletePacket(networkStream, _readTimeout);

                    try
                    {
                        string response = _requestHandler(read);

                        // A null reply sends nothing, and the client sees the connection close.
                        if (response != null)
                        {
                            TcpHelpers.SendCompletePacket(networkStream, response);
                        }
                    }
                    catch (Exception e)
                    {
                        // A handler exception is logged and the loop continues with the next
                        // client.
                        Logger.Error(
                            "The request handler threw an unhandled exception. RequestHandlers should handle their exception and always return a valid value. Will log and continue.",
                            e);
                    }
                    tcpClient.Close();
                }
            }
            finally
            {
                Logger.Info("End.");
            }
        }
    }
}
