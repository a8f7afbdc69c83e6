/*
 * A custom alert raised by a protocol adapter, tagged with the adapter, protocol and instance it
 * came from.
 */
using Dratavo.IoT.Common.Definitions;

namespace Dratavo.IoT.TransactionEngine.Communication
{
    public class PACustomAlert
    {
        public string? ProtocolAdapterInternalId { get; set; }
        public string? ProtocolInternalId { get; set; }
        public string? ProtocolInstanceAddress { get; set; }
        public PACustomAlertMessage? Message { get; set; }
    }
}
