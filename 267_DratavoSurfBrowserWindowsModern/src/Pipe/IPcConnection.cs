using System;

namespace Dratavo.SurfBrowser.WindowsModern.Pipe
{
    /// <summary>
    /// Defines an interface for a pipe client (requester) or pipe server (responder) connections.
    /// </summary>
    public interface IPcConnection : IDisposable
    {
        /// <summary>
        /// Disconnection event. Raised when the pipe client or pipe server are disconnected on of them ends communication.
        /// </summary>
        event EventHandler Disconnected;

        /// <summary>
        /// Message received event. Raised when a message (string) is received from pipe client or server.
        /// </summary>
        event EventHandler<MessageReceivedEventArgs> MessageReceived;
    }
}
