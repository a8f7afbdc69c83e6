/*
 * Pairs a Unix-millisecond expiration time with a connection, stored per id by
 * MessageExpirationHandler.
 */
using Dratavo.IoT.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.IoT.Protocols.Utilities.PACommon
{
    public class MessageExpirationInfo
    {
        public long ExpirationTime { get; set; }

        public IConnectionInfo Connection { get; set; }
    }
}
