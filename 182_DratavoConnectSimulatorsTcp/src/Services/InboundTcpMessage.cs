using System.Buffers;

namespace Dratavo.Connect.Simulators.Tcp.Services
{
    /// <summary>
    /// One chunk a TCP client sent to a device. It owns a buffer rented from the shared array pool
    /// (only the first Length bytes count) and returns it on Dispose.
    /// </summary>
    public sealed class InboundTcpMessage(string deviceId, byte[] bytes, int length) : IDisposable
    {
        public string DeviceId { get; } = deviceId;
        public byte[] Bytes { get; private set; } = bytes;
        public int Length { get; } = length;

        public void Dispose()
        {
            var rented = Bytes;
            Bytes = null;
            if (rented != null) ArrayPool<byte>.Shared.Return(rented);
        }
    }
}
