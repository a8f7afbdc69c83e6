using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Encapsulates a Message-based connection as defined by the Comm Protocol.
    /// </summary>
    public interface ICommConnection
    {
        /// <summary>
        /// The underlying DataLink to send data over
        /// </summary>
        IConnection DataLink { get; }

        /// <summary>
        /// The user context supplied by the application
        /// </summary>
        object UserContext { get; set; }

        /// <summary>
        /// Indicates whether the connection has been authenticated by the application.
        /// </summary>
        bool IsAuthenticated { get; set; }

        /// <summary>        
        /// Indicates whether the connection is allowed to send the Pulse messages
        /// or not. On by default.
        /// </summary>
        bool PulseEnabled { get; set; }

        /// <summary>
        /// The protocol communication version
        /// </summary>
        CommVersion CommVersion { get; }

        /// <summary>
        /// Last time the device sent a Pulse message
        /// </summary>
        DateTime LastActiveTime { get; }

        /// <summary>
        /// Returns the number of miniseconds between the LastActiveTime and now.
        /// This should be enough to allow us to estiamte the device activity.
        /// </summary>
        int PulseLatency { get; }

        /// <summary>
        /// The configuration used for signing a message (Tampering protection)
        /// </summary>
        MessageSigningConfiguration SigningConfiguration { get; set; }

        /// <summary>
        /// Closes the connection
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Sends a message; throws if something bad happen
        /// </summary>
        void Send(Message message);

        /// <summary>
        /// Fire-and-forget send for the message. Any exceptions occurred during
        /// the operation will be ignored.
        /// </summary>
        ValueTask SendAsync(Message message, CancellationToken cancellationToken);

        /// <summary>
        /// Sends a specified message request and awaits result.
        /// </summary>
        /// <param name="request">The request message to send</param>
        /// <param name="timeout">The message timeout in milliseconds</param>
        /// <param name="cancellationToken">The cancellation token</param>
        ValueTask<Message> SendRequestAsync(Message request, int timeout, CancellationToken cancellationToken);

        /// <summary>
        /// Sends a message without a response or timeout
        /// </summary>
        void SendNotify(Message message);

        /// <summary>
        /// Sends a reply message to a connection
        /// </summary>
        void SendReply(Message message);

        /// <summary>
        /// Sends a message request and awaits message response in another thread.
        /// If the required response isn't received due to timeout the originator
        /// message will be returned.
        /// </summary>
        /// <param name="request">The request message to send</param>
        /// <param name="timeout">The message timeout in milliseconds</param>
        /// <returns>The response message</returns>
        /// <exception cref="TimeoutException">Timeout while waiting for the response. The client is re-sent the original message</exception>
        Task<Message> SendRequestAsync(Message request, int timeout = -1);

        /// <summary>
        /// Sends a message request and awaits message response in a blocking 
        /// fashion. This method blocks until the response was received, or timeout
        /// triggered. If timeout triggered then the request message is returned
        /// </summary>
        /// <param name="request">The request message to send</param>
        /// <param name="timeout">The message timeout in milliseconds</param>
        /// <returns>The response message</returns>
        /// <exception cref="TimeoutException">Timeout while waiting for the response. The client is re-sent the original message</exception>
        Message SendRequest(Message request, int timeout = -1);

        /// <summary>
        /// This method waits asynchronously until the specified numbers of
        /// milliseconds elapsed or the specified message type was received. This
        /// method is fall-safe because does not throw an exception if the message
        /// hasn't been received. The method returns null if the message wasn't
        /// received during given number of milliseconds.
        /// </summary>
        /// <param name="messageType">The message type to wait for</param>
        /// <param name="timeout">Number of milliseconds to wait during the message may occurr</param>
        /// <returns>The message received or null</returns>
        Task<Message> WaitMessageAsync(int messageType, int timeout = -1);

        /// <summary>
        /// Adds an instance of message filter
        /// </summary>
        void AddFilter(IMessageFilter filter);

        /// <summary>
        /// Removes the filter
        /// </summary>
        void RemoveFilter(IMessageFilter filter);
    }
}
