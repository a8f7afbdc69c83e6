using Dratavo.IoT.Common.MultiTaskBufferization;

namespace Dratavo.IoT.TransactionEngine.Connections
{
    /// <summary>
    /// Telemetry hub for the <see cref="ProtocolAdapterServer"/>.
    /// </summary>
    /// <seealso cref="MultiTaskBufferTelemetryHub" />
    public class ProtocolAdapterServerBufferTelemetry : MultiTaskBufferTelemetryHub
    {
        /// <summary>
        /// Used both as the hub Id and as the buffer config ID in ProtocolAdapterServer.
        /// </summary>
        public const string BufferId = "PaIncomingTcpBuffer";
        public override string Id => BufferId;
    }
}
