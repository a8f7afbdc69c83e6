/*
 * Carries one received TCP payload together with the sending client's address, GUID and id.
 */
using Dratavo.Connect.Common;

namespace Dratavo.Connect.TransactionEngine.Connections
{
    internal class PaMessageReceivedEvenInfo
    {
        public byte[] TcpData { get; set; }
        public string ClientIpPort { get; set; }
        public Guid ClientGuid { get; set; }
        public string ClientId { get; set; }
    }
}
