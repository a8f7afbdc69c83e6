using System.Threading;
using System.Threading.Tasks;
using System.IO.Pipes;

namespace Dratavo.SurfBrowser.WindowsModern.Pipe
{
    /// <summary>
    /// Defines an interface for Named Pipe client.
    /// </summary>
    public interface INamedPipeClientStream
    {

        /// <summary>
        /// Gets the name of the pipe.
        /// </summary>
        string PipeName { get; }

        /// <summary>
        /// Indicates whether pipe client is currently connected
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Gets or sets the read mode for the pipe.
        /// </summary>
        PipeTransmissionMode ReadMode { get; set; }

        /// <summary>
        /// Asynchronously connects to named pipe server.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token to cancel the connection process.</param>
        /// <exception cref="System.IO.IOException">IO failure, such as when the pipe is broken or disconnected.</exception>
        Task ConnectAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Pipe stream used for read/write communication with Named pipe
        /// </summary>
        PipeStream PipeStream();

        /// <summary>
        /// Closes the named pipe client.
        /// </summary>
        void Close();

        /// <summary>
        /// Disposes the resources used by the Named Pipe client.
        /// </summary>
        void Dispose();
    }
}
