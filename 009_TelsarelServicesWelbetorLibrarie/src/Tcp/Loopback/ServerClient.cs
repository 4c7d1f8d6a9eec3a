/*
 * Client side of a localhost TCP exchange framed by a single ETX character. Each call opens a new
 * connection to the configured port and sends UTF-8 text ending in ETX. SendAndForget uses the
 * shared TcpHelpers sender and closes without reading. SendAndReadResponse writes the same framing
 * itself, reads until an ETX arrives or the peer closes, and strips the trailing ETX from the
 * reply.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Telsarel.Services.Welbetor.Libraries.Tcp.Loopback
{
    public class ServerClient : IServerClient
    {
        public const string LOOPBACK_HOSTNAME = "localhost";

        private readonly int _port;
        private readonly int _readTimeout;
        private readonly int _maxMessageSize;

        /// <summary>
        /// The default maximum is 1,048,576, and it is compared against the number of characters
        /// received, not bytes. The read timeout is in milliseconds.
        /// </summary>
        public ServerClient(int port, int readTimeout = TcpHelpers.READ_TIMEOUT_DEFAULT, int maxMessageSize = 1048576)
        {
            _maxMessageSize = maxMessageSize;
            _port = port;
            _readTimeout = readTimeout;
        }

        public void SendAndForget(string data, bool automaticallyAppendEtx = true)
        {
            // A fresh connection per call, so no connection state carries over between calls.
            var client = new TcpClient(LOOPBACK_HOSTNAME, _port);

            using (NetworkStream stream = client.GetStream())
            {
                TcpHelpers.SendCompletePacket(stream, data, automaticallyAppendEtx);
            }
            client.Close();
        }

        public string SendAndReadResponse(string data, bool automaticallyAppendEtx = true)
        {
            var client = new TcpClient(LOOPBACK_HOSTNAME, _port);
            using (NetworkStream stream = client.GetStream())
            {
                // The ETX is added only when it is missing, so text already ending in ETX is not
                // doubled.
                data = automaticallyAppendEtx ? TryAppendEtx(data) : data;
                byte[] bytes = Encoding.UTF8.GetBytes(data);
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush();

                string received = ReadMessage(stream);
                // The reply must end exactly in ETX. Text after the ETX, or a peer that closes
                // before sending one, makes TrimEtx throw InvalidOperationException.
                received = TrimEtx(received);
                client.Close();
                return received;
            }
        }

        private string TryAppendEtx(string data)
        {
            if (!data.EndsWith(TcpHelpers.ETX_CHARACTER.ToString()))
            {
                data += TcpHelpers.ETX_CHARACTER;
            }
            return data;
        }

        private string TrimEtx(string data)
        {
            if(!data.EndsWith(TcpHelpers.ETX_CHARACTER.ToString()))
            {
                throw new InvalidOperationException("This string does not end with an ETX character. This is invalid.");
            }
            // Removes only the final ETX. For example, "ok" followed by ETX becomes "ok".
            return data.Substring(0, data.Length - 1);
        }

        /// <summary>
        /// Reads in 2048-byte chunks and stops at the first chunk whose accumulated text contains
        /// ETX, or when a read returns 0 bytes. It returns everything received, which may include
        /// text after the ETX.
        /// </summary>
        private string ReadMessage(Stream stream)
        {
            var bytes = new Byte[2048];
            var stringBuilder = new StringBuilder();
            var numberOfBytesRead = -1;
            stream.ReadTimeout = _readTimeout;

            do
            {
                try
                {
                    numberOfBytesRead = stream.Read(bytes, 0, bytes.Length);
                }
                catch (IOException ex)
                {
                    // A socket timeout arrives wrapped in an IOException and is rethrown as a
                    // TimeoutException. Other I/O errors are rethrown unchanged.
                    if (ex.InnerException is SocketException socketException)
                    {
                        if (socketException.SocketErrorCode == SocketError.TimedOut)
                        {
                            throw new TimeoutException("The message was not received in time. This may be because the caller did not end the request message with the ETX.", ex.InnerException);
                        }
                    }
                    throw;
                }

                Decoder decoder = Encoding.UTF8.GetDecoder();
                var chars = new Char[decoder.GetCharCount(bytes, 0, numberOfBytesRead)];
                decoder.GetChars(bytes, 0, numberOfBytesRead, chars, 0);
                stringBuilder.Append(chars);
                // The ETX check runs before the size check, so a chunk that completes the message
                // ends the read even if the total is over the limit.
                if (stringBuilder.ToString().IndexOf(TcpHelpers.ETX_CHARACTER) != -1)
                {
                    break;
                }

                // The size limit is only reached while an ETX is still missing, so it stops
                // unbounded reads from a peer that never sends one.
                if (stringBuilder.Length > _maxMessageSize)
                {
                    throw new Exception("Message size exceeds maximum.");
                }

            } while (numberOfBytesRead != 0);

            return stringBuilder.ToString();
        }
    }
}
