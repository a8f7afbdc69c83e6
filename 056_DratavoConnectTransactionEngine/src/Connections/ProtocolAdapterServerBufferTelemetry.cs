/*
 * Telemetry hub for the incoming protocol-adapter buffer; Id returns the fixed BufferId that
 * ProtocolAdapterServer uses to fetch it.
 */
using Dratavo.Connect.Common.MultiTaskBufferization;

namespace Dratavo.Connect.TransactionEngine.Connections;

public class ProtocolAdapterServerBufferTelemetry : MultiTaskBufferTelemetryHub
{
    public const string BufferId = "PaIncomingTcpBuffer";

    public override string Id => BufferId;
}
