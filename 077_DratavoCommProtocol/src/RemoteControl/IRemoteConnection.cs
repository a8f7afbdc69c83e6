using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Comm.Protocol.RemoteControl
{
    /// <summary>
    /// Represents a connection for RC protocol
    /// </summary>
    public interface IRemoteConnection
    {
        /// <summary>
        /// Gets or sets the encryption key.
        /// </summary>
        byte EncryptionKey { get; set; }

        /// <summary>
        /// Gets or sets the decryption key.
        /// </summary>
        byte DecryptionKey { get; set; }


        /// <summary>
        /// Gets or sets the message processing timeout in milliseconds
        /// </summary>
        int Timeout { get; set; }

        /// <summary>
        /// Gets or sets the message processor
        /// </summary>
        IMessageProcessor Processor { get; set; }

        /// <summary>
        /// Gets the underlying communication connection.
        /// </summary>
        IConnection DataLink { get; }
      
        /// <summary>
        /// Sends the specified <see cref="PocketMessage"/>
        /// </summary>
        /// <param name="message">The message to send</param>
        void Send(PocketMessage message);

        /// <summary>
        /// Waits for the next message available.
        /// </summary>
        /// <param name="cancellationToken">A token used to cancel any pending operation.</param>
        /// <returns>A task that represents the asynchronous read operation. 
        /// The value of the TResult parameter contains the received message or null if cancelled.</returns>
        Task<PocketMessage> WaitAsync(CancellationToken cancellationToken);
    }
}
