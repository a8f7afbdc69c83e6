using Serilog;

namespace Dratavo.Connect.Simulators.Tcp.Services;

using Dratavo.Connect.Simulators.Tcp.TcpServer;

using System.Buffers;
using System.Reflection;

/// <summary>
/// Handler for TCP messages.
/// </summary>
/// <remarks>
/// Initializes a new instance of the <see cref="TcpMessageHandler"/> class.
/// </remarks>
/// <param name="inboundMessageBus">The message bus for handling inbound messages.</param>
public class TcpMessageHandler(InboundTcpDeviceMessageBus inboundMessageBus)
{
    // Serilog Logger
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Chunks over 128 MB are dropped before renting, and the bound keeps the int cast below from
    /// overflowing.
    /// </summary>
    private const int MaxInboundChunkBytes = 128 << 20; // 128 MB

    /// <summary>
    /// Handle inbound messages.
    /// </summary>
    /// <param name="deviceId">The device ID that sent the message.</param>
    /// <param name="buffer">Contents of the message.</param>
    /// <param name="offset">Position in buffer where data starts..</param>
    /// <param name="length">Length of the message.</param>
    public void HandleMessage(string deviceId, byte[] buffer, long offset, long length)
    {
        // Empty or negative lengths are ignored, so no zero-length message reaches the bus.
        if (length <= 0)
        {
            return;
        }

        // This shouldn't really happen but I'm being safe. I don't want to blow up the memory.
        // Imagine if someone sent a 4GB message or something... RIP
        if (length > MaxInboundChunkBytes)
        {
            Log.Warning("Inbound TCP chunk too large: {Lenght} bytes for device {DeviceId}", length, deviceId);
            return;
        }

        // The bound check above means this cast cannot overflow.
        var len = checked((int)length);

        // There are many messages being thrown back at the same time that OBVIOUSLY
        // wack up the memory. Instead of using the casual copying of data to the new buffers.
        // We'll just rent some memory and pass around what we got left over from the
        // TCP library that handles the read sequence.
        byte[] pooled = ArrayPool<byte>.Shared.Rent(len);
        // The data is copied out because the session's receive buffer can be reused once this call
        // returns.
        Buffer.BlockCopy(buffer, (int)offset, pooled, 0, len);

        // The message now owns the rented array; whoever disposes it returns that array to the
        // pool.
        var deviceTcpMessage = new InboundTcpMessage(deviceId, pooled, len);

        // Write message to device. This actually also does the processing as well.
        if (!inboundMessageBus.TryWrite(deviceTcpMessage))
        {
            // A rejected write would leak the rented array, so the message is disposed here.
            deviceTcpMessage.Dispose();
            Log.Error("Failed to put inbound TCP message into bus.");
        }
    }

    public void InformOnDeviceDisconnected(string deviceId) => inboundMessageBus.InformOnDeviceDisconnected(deviceId);
}
