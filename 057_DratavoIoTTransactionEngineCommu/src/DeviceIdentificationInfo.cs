/*
 * Identifies one target device by numeric id, internal id, owning protocol adapter and protocol
 * instance address.
 */
namespace Dratavo.IoT.TransactionEngine.Communication
{
    public class DeviceIdentificationInfo
    {
        public int DeviceId { get; set; }

        public string? DeviceInternalId { get; set; }

        public string? ProtocolAdapterInternalId { get; set; }

        public string? ProtocolInstanceAddress { get; set; }
    }
}
