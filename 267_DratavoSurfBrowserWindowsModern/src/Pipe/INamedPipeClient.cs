using System;

namespace Dratavo.SurfBrowser.WindowsModern.Pipe
{
    /// <summary>
    /// Represents a pipe client responsible for initializing connection, reading/writing strings.
    /// </summary>
    public interface INamedPipeClient : IPcConnection, IDisposable
    {
        /// <summary>
        /// When a Pipe client connects to the pipe.
        /// </summary>
        event EventHandler ConnectedToServer;

        /// <summary>
        /// When a pipe client is started.
        /// </summary>
        event EventHandler ClientStarted;

        /// <summary>
        /// Starts named pipe client. The client connects and registers to the named pipe server.
        /// </summary>
        void Start();

        /// <summary>
        /// Sends the string to pipe server.
        /// </summary>
        /// <param name="message">Message to send</param>
        System.Threading.Tasks.Task Send(string message);

        /// <summary>
        /// Stops named pipe client.
        /// </summary>
        void Stop();
    }
}
