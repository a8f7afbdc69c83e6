using System;

namespace Dratavo.IoT.TransactionEngine.Connections
{
    /// <summary>
    /// MessageReceived event arguments that are recorded when a PA message is received
    /// </summary>
    internal class PaMessageReceivedEvenInfo
    {
        /// <summary>
        /// Incoming PA message
        /// </summary>
        public byte[] TcpData { get; set; }

        /// <summary>
        /// PA IP/port
        /// </summary>
        public string ClientIpPort { get; set; }

        /// <summary>
        /// Incoming client GUID
        /// </summary>
        public Guid ClientGuid { get; set; }

        /// <summary>
        /// Incoming client identity
        /// </summary>
        public string ClientId { get; set; }
    }
}
