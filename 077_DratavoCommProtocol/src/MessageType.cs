namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// The list of every generic message type processed by the communicator.
    /// </summary>
    public enum MessageType : uint
    {
        /// <summary>
        /// Names that share a number, like Task and Timer, are the same value to the runtime, so a
        /// switch cannot tell them apart.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Agent notifies the connection state and parameters
        /// </summary>
        ConnectionInfo = 1,

        /// <summary>
        /// Periodic task execution notification. Applies to CAB packages 4.0 and later.
        /// </summary>
        Task = 2,

        /// <summary>
        /// Periodc task execution notification (periodic request/response). Applies to
        /// CAB packages 3.0 and earlier.
        /// </summary>
        Timer = 2,

        /// <summary>
        /// To send a periodic connection status notification. Applies to CAB packages
        /// 4.0 and later
        /// </summary>
        Pulse = 3,

        /// <summary>
        /// Debit messaging for troubleshooting
        /// </summary>
        Debug = 4,

        /// <summary>
        /// Meeting message used to notify the parties that they could start the
        /// communication protocol
        /// </summary>
        Meeting = 5,

        /// <summary>
        /// Test message for troubleshooting
        /// </summary>
        Test = 6,

        /// <summary>
        /// Simple one-way notification message
        /// </summary>
        Notify = 20,

        /// <summary>
        /// Messages reserved for generic user applications which use the communicator
        /// </summary>
        User = 21,
    }
}
