using Dratavo.SurfBrowser.WindowsModern.Logging;
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Utilities
{
    /// <summary>
    /// Provides functionality to write HTTP responses to a network stream.
    /// Focuses on sending standard responses as part of processing HTTP CONNECT requests.
    /// </summary>
    public class HttpResponseWritter : IHttpResponseWritter
    {
        private readonly ITraceLogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpResponseWritter"/> class.
        /// </summary>
        /// <param name="logger">Logger for tracing info, warnings, and errors.</param>
        /// <exception cref="ArgumentNullException">Thrown if logger is null.</exception>
        public HttpResponseWritter(ITraceLogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Asynchronously writes the HTTP/1.1 "200 Connection Established" response to the client stream.
        /// This response indicates successful processing of an HTTP CONNECT request.
        /// </summary>
        /// <param name="stream">The network stream to write the response to.</param>
        /// <param name="cancellationToken">Cancellation token to observe for operation cancellation.</param>
        /// <returns>A task representing the asynchronous write operation.</returns>
        public async Task WriteConnectionEstablishedResponseAsync(NetworkStream stream, CancellationToken cancellationToken)
        {
            try
            {
                // The empty line (CRLF CRLF) ends the header block with no body. After that the
                // client treats the connection as a raw tunnel.
                var response = Encoding.UTF8.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n");
                await stream.WriteAsync(response, 0, response.Length, cancellationToken).ConfigureAwait(false);
                // Flushing makes sure the client has the response before any tunnelled bytes are
                // relayed on the same stream.
                await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
                _logger.Info("Sent connection established response");
            }
            catch (Exception ex)
            {
                // Failures are only logged. The caller gets a completed task either way and cannot
                // tell from it whether the client received the response.
                _logger.Error($"Failed to send connection established response: {ex}");
            }  
        }
    }
}
