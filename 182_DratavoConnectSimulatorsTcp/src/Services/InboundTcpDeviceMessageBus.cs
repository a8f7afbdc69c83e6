/*
 * Buffers inbound device messages in a bounded channel that many producers may write and a single
 * consumer reads, and relays device-disconnect notices to whoever subscribes to its event.
 */
using System.Threading.Channels;

namespace Dratavo.Connect.Simulators.Tcp.Services
{
    public class InboundTcpDeviceMessageBus
    {
        private readonly Channel<InboundTcpMessage> _ch;

        public InboundTcpDeviceMessageBus(int capacity = 50_000)
        {
            // When the channel is full, a write discards the oldest unread message to make room
            // instead of failing, so producers never block.
            _ch = Channel.CreateBounded<InboundTcpMessage>(new BoundedChannelOptions(capacity)
            {
                SingleReader = true,
                SingleWriter = false,
                FullMode = BoundedChannelFullMode.DropOldest
            });
        }

        public virtual ChannelReader<InboundTcpMessage> Reader => _ch.Reader;
        public virtual bool TryWrite(InboundTcpMessage msg) => _ch.Writer.TryWrite(msg);

        public event Action<string> OnDisconnected;

        public void InformOnDeviceDisconnected(string deviceId)
        {
            OnDisconnected?.Invoke(deviceId);
        }
    }
}
