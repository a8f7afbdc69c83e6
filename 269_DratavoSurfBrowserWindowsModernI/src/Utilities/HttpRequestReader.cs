using Dratavo.SurfBrowser.WindowsModern.Logging;
using System;
using System.Buffers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Utilities
{
    /// <summary>
    /// Provides functionality to read HTTP requests from a network stream.
    /// Reads the initial request data and determines if subsequent packets should be read.
    /// </summary>
    public class HttpRequestReader : IHttpRequestReader
    {
        private const int InitialBufferSize = 8192;
        private readonly ITraceLogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpRequestReader"/> class.
        /// </summary>
        /// <param name="logger">Logger instance to log informational messages and errors.</param>
        /// <exception cref="ArgumentNullException">Thrown if logger is null.</exception>
        public HttpRequestReader(ITraceLogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Asynchronously reads the initial HTTP request data from the specified network stream.
        /// </summary>
        /// <param name="stream">The network stream to read data from.</param>
        /// <param name="cancellationToken">Cancellation token to observe for operation cancellation.</param>
        /// <returns>
        /// A task representing the asynchronous read operation, with a tuple result containing:
        /// the raw byte array of the request, and the UTF-8 decoded request string if successful.
        /// If reading or decoding fails, the byte array or string may be null.
        /// </returns>
        public async Task<(byte[] requestBytes, string requestStr)> ReadInitialRequestAsync(NetworkStream stream, CancellationToken cancellationToken)
        {
            // The rented array can be larger than 8192, and the read below uses its full length.
            // Only one ReadAsync is made, so bytes arriving in a later packet are not part of the
            // result.
            byte[] buffer = ArrayPool<byte>.Shared.Rent(InitialBufferSize);
            try
            {
                int initialRequestBytesRead;
                try
                {
                    initialRequestBytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.Error($"Socket exception occurred while reading: {ex}");
                    // Every failure path returns an empty array and an empty string rather than
                    // null, so callers can test Length.
                    return (Array.Empty<byte>(), string.Empty);
                }

                // ReadAsync returns 0 when the peer has closed the connection without sending
                // anything.
                if (initialRequestBytesRead <= 0)
                {
                    _logger.Error("No bytes were read from the stream.");
                    return (Array.Empty<byte>(), string.Empty);
                }

                // The bytes are copied into an exact-length array because the pooled buffer goes
                // back to the pool in finally and may be reused by another renter.
                var request = new byte[initialRequestBytesRead];
                Buffer.BlockCopy(buffer, 0, request, 0, initialRequestBytesRead);

                string requestString;
                try
                {
                    // Encoding.UTF8 replaces invalid byte sequences with U+FFFD instead of
                    // throwing, so malformed input normally still yields a string here.
                    requestString = Encoding.UTF8.GetString(request);
                }
                catch (Exception ex)
                {
                    _logger.Error($"Failed to decode bytes to UTF-8 string: {ex}");
                    return (request, string.Empty);
                }

                return (request, requestString);
            }
            catch (Exception ex)
            {
                _logger.Error("Error occured while reading request: " + ex.Message);
                return (Array.Empty<byte>(), string.Empty);
            }
            finally
            {
                // This runs on every path, including the early returns, so each Rent is paired
                // with exactly one Return.
                ArrayPool<byte>.Shared.Return(buffer, clearArray: false);
            }
        }
    }
}
