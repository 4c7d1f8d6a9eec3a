/*
 * Shared framing helpers for the TCP code: a message is UTF-8 text ending in a single ETX
 * character. Senders append the ETX when it is missing and flush. Readers collect chunks until one
 * contains ETX or the stream ends, keep text up to the first ETX, and by default remove the ETX.
 * The ETX constant and default read timeout are also used as defaults by the loopback client and
 * listener.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Telsarel.Libraries.Arguments;
using Telsarel.Libraries.Logging;

namespace Telsarel.Services.Welbetor.Libraries.Tcp
{
    public class TcpHelpers
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The default read timeout, in milliseconds.
        /// </summary>
        public const int READ_TIMEOUT_DEFAULT = 2500;
        /// <summary>
        /// U+0003, which marks the end of each message.
        /// </summary>
        public const char ETX_CHARACTER = '\u0003';

        /// <summary>
        /// Removes exactly one trailing ETX, and throws InvalidOperationException if the text
        /// doesn't end with one.
        /// </summary>
        internal static string TrimEtx(string data)
        {
            ArgumentHelpers.GuardAgainstNull(data, nameof(data));
            if (!data.EndsWith(ETX_CHARACTER.ToString()))
            {
                throw new InvalidOperationException("This string does not end with an ETX character. This is invalid.");
            }
            return data.Substring(0, data.Length - 1);
        }

        /// <summary>
        /// Appends an ETX only when missing. Example: "abc" becomes "abc"+ETX, and "abc"+ETX is
        /// returned unchanged.
        /// </summary>
        internal static string TryAppendEtx(string data)
        {
            ArgumentHelpers.GuardAgainstNull(data, nameof(data));
            if (!data.EndsWith(ETX_CHARACTER.ToString()))
            {
                data += ETX_CHARACTER;
            }
            return data;
        }

        /// <summary>
        /// Writes the framed text as UTF-8 and flushes. A failure is logged and rethrown. An ETX in
        /// the middle of the data would end the message early on the reading side.
        /// </summary>
        internal static void SendCompletePacket(Stream stream, string data, bool automaticallyAppendEtx = true)
        {
            try
            {
                data = automaticallyAppendEtx ? TryAppendEtx(data) : data;
                byte[] bytes = Encoding.UTF8.GetBytes(data);
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush();
            }
            catch (Exception e)
            {
                Logger.Info($"An error occurred while trying to send the request.", e);
                throw;
            }
        }

        /// <summary>
        /// Reads in 2048-byte chunks until the latest chunk contains an ETX or a read returns 0
        /// bytes. Socket timeouts become TimeoutException, and other I/O errors are rethrown.
        /// </summary>
        internal static string ReadCompletePacket(Stream stream, int readTimeout = READ_TIMEOUT_DEFAULT, bool automaticallyCleaveEtx = true)
        {
            var bytes = new Byte[2048];
            var stringBuilder = new StringBuilder();
            var numberOfBytesRead = -1;
            stream.ReadTimeout = readTimeout;
            char[] chars;

            do
            {
                try
                {
                    numberOfBytesRead = stream.Read(bytes, 0, bytes.Length);
                }
                catch (IOException ex)
                {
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
                chars = new Char[decoder.GetCharCount(bytes, 0, numberOfBytesRead)];
                decoder.GetChars(bytes, 0, numberOfBytesRead, chars, 0);
                // Only the newest chunk is checked for ETX in the loop condition; earlier chunks
                // were already checked on their own passes.
                stringBuilder.Append(chars);

            } while (!chars.Any(c => c == ETX_CHARACTER) && numberOfBytesRead != 0);

            var read = stringBuilder.ToString();

            // Example: "abc"+ETX+"xyz" keeps "abc"+ETX, then drops the ETX to give "abc". Without
            // any ETX the index is -1, the text becomes empty, and TrimEtx throws.
            var indexOfEtx = read.IndexOf(ETX_CHARACTER);
            read = read.Substring(0, indexOfEtx + 1);

            read = automaticallyCleaveEtx ? TrimEtx(read) : read;

            return read;
        }
    }
}
