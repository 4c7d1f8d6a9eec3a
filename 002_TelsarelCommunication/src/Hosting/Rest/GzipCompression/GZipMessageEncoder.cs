/*
 * Wraps another WCF message encoder so that outgoing messages can be gzip-compressed while
 * everything else is passed through to it. Content type, media type, message version and both
 * ReadMessage overloads are forwarded to the wrapped encoder unchanged, so incoming bodies are
 * never decompressed here. On write, both the buffered and the streamed path check the message's
 * HTTP response property for a Content-Encoding header containing "gzip". Only then do they
 * compress the wrapped encoder's output. The encoder itself never sets that header, so the code
 * producing the response must add it beforehand.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.ServiceModel.Channels;
using Telsarel.Libraries.Logging;

namespace Telsarel.Communication.Hosting.Rest.GzipCompression
{
    /// <summary>
    /// Decorator over the wrapped encoder held in innerEncoder, which the constructor requires to
    /// be non-null.
    /// </summary>
    public class GZipMessageEncoder : MessageEncoder
    {
        /// <summary>
        /// One logger per declaring type, used only for the unknown content-type warning.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static string GZipContentType = "application/gzip";

        private MessageEncoder innerEncoder;

        /// <summary>
        /// A null encoder throws ArgumentNullException; the finally block still traces the exit.
        /// </summary>
        internal GZipMessageEncoder(MessageEncoder messageEncoder)
        {
            TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, 0, "Entering::Constructor for GZipMessageEncoder");

            try
            {
                if (messageEncoder == null)
                {
                    throw new ArgumentNullException("messageEncoder",
                                                    "A valid message encoder must be passed to the GZipEncoder");
                }

                innerEncoder = messageEncoder;
            }
            finally
            {
                TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, 0, "Exiting::Constructor for GZipMessageEncoder");
            }
        }

        public override string ContentType
        {
            get { return innerEncoder.ContentType; }
        }

        public override string MediaType
        {
            get { return innerEncoder.MediaType; }
        }

        public override MessageVersion MessageVersion
        {
            get { return innerEncoder.MessageVersion; }
        }

        /// <summary>
        /// Always returns true, so this encoder accepts every content type. The switch only decides
        /// whether to log a warning. A null contentType throws NullReferenceException at
        /// ToLowerInvariant.
        /// </summary>
        public override bool IsContentTypeSupported(string contentType)
        {
            TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, 0, "Entering::" + MethodBase.GetCurrentMethod().Name);

            try
            {
                // Lower-casing makes the match case-insensitive, so "Application/JSON" is treated
                // as a known type.
                var compareType = contentType.ToLowerInvariant();

                TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, 0, $"Content-Type is: {compareType}. Returning true that this content type can be handled.");

                const string messageText = "GZipMessageEncoder found unrecognized contentType {0}. "
                                            + "Will attempt to handle. However, message processing may fail. "
                                            + "If so, this content type should explictly return FALSE as a "
                                            + "content type that can be handled.";

                // The three listed types fall through silently; any other value is logged through
                // the warning template and then accepted.
                switch (compareType)
                {
                    case "text/html":
                    case "application/json":
                    case "application/x-binary":
                        break;
                    default:
                        Logger.Warn(string.Format(messageText, compareType));
                        break;
                }

                return true;
            }
            finally
            {
                TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, 0, "Exiting::" + MethodBase.GetCurrentMethod().Name);
            }
        }
    
        /// <summary>
        /// Gzips the bytes of buffer and copies them into a pooled buffer, starting at index
        /// messageOffset. The incoming buffer's array is returned to bufferManager, so the caller
        /// must not use it afterwards. Example: 1000 input bytes that compress to 300 with
        /// messageOffset 8 take a pooled buffer of at least 308 bytes, with the data at index 8.
        /// </summary>
        private static ArraySegment<byte> CompressBuffer(ArraySegment<byte> buffer, BufferManager bufferManager, int messageOffset)
        {
            TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, 0, "Enter " + MethodBase.GetCurrentMethod().Name);

            try
            {
                using (var memoryStream = new MemoryStream())
                {
                    // leaveOpen is true, so disposing the gzip stream closes the footer but keeps
                    // memoryStream readable. The inner using must end before ToArray, or the
                    // output would be incomplete.
                    using (GZipStream gzStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
                    {
                        gzStream.Write(buffer.Array, buffer.Offset, buffer.Count);
                    }

                    byte[] compressedBytes = memoryStream.ToArray();
                    var totalLength = messageOffset + compressedBytes.Length;
                    var bufferedBytes = bufferManager.TakeBuffer(totalLength);
                    Array.Copy(compressedBytes, 0, bufferedBytes, messageOffset, compressedBytes.Length);

                    bufferManager.ReturnBuffer(buffer.Array);
                    var result = new ArraySegment<byte>(bufferedBytes, messageOffset,
                        bufferedBytes.Length - messageOffset);

                    return result;
                }
            }
            finally
            {
                TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, 0, "Exit::" + MethodBase.GetCurrentMethod().Name);
            }
        }

        public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType)
        {
            return innerEncoder.ReadMessage(buffer, bufferManager, contentType);
        }

        public override Message ReadMessage(Stream stream, int maxSizeOfHeaders, string contentType)
        {
            return innerEncoder.ReadMessage(stream, maxSizeOfHeaders, contentType);
        }

        /// <summary>
        /// The wrapped encoder always writes at offset 0. The caller's messageOffset is applied
        /// only on the compressed path, inside CompressBuffer.
        /// </summary>
        public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset)
        {
            TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, 0, "Entering::" + MethodBase.GetCurrentMethod().Name);

            try
            {
                // Check for httpResponse resposeMessageInfo
                object obj;

                if (message.Properties.TryGetValue(HttpResponseMessageProperty.Name, out obj))
                {
                    var httpResponse = obj as HttpResponseMessageProperty;
                    if (httpResponse != null)
                    {
                        // The header check is an ordinal substring test, so "x-gzip" matches but
                        // "GZIP" does not. A missing header gives null, which the ?? turns into no
                        // compression.
                        if (httpResponse.Headers["Content-Encoding"]?.Contains("gzip") ?? false)
                            return CompressBuffer(innerEncoder.WriteMessage(message, maxMessageSize, bufferManager, 0), bufferManager, messageOffset);
                    }
                }

                return innerEncoder.WriteMessage(message, maxMessageSize, bufferManager, 0);
            }
            finally
            {
                TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, 0, "Exiting::" + MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Streamed counterpart of the buffered WriteMessage, using the same header rule.
        /// </summary>
        public override void WriteMessage(Message message, Stream stream)
        {
            TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, 0, "Entering::" + MethodBase.GetCurrentMethod().Name);

            try
            {
                // Check for httpResponse resposeMessageInfo
                object obj;

                if (message.Properties.TryGetValue(HttpResponseMessageProperty.Name, out obj))
                {
                    var httpResponse = obj as HttpResponseMessageProperty;
                    if (httpResponse != null)
                    {
                        if (httpResponse.Headers["Content-Encoding"]?.Contains("gzip") ?? false)
                        {
                            // leaveOpen keeps the caller's stream open after the wrapper is
                            // disposed. Disposing it writes the gzip footer before the Flush
                            // below.
                            using ( var gzStream = new GZipStream(stream, CompressionMode.Compress, true))
                            {
                                innerEncoder.WriteMessage(message, gzStream);
                            }

                            stream.Flush();

                            return;
                        }
                    }
                }

                innerEncoder.WriteMessage(message, stream);
            }
            finally
            {
                TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, 0, "Exiting::" + MethodBase.GetCurrentMethod().Name);
            }
        }
    }
}
