/*
 * Announces one newly found device: its internal ids, the protocol adapter and protocol instance
 * it belongs to, its API type and device ids, and its connection status.
 */
using Dratavo.IoT.Common.Definitions;

namespace Dratavo.IoT.TransactionEngine.Communication
{
    public class NewDevice
    {
        public string? DeviceInternalId { get; set; }

        public string? ProtocolAdapterInternalId { get; set; }

        public string? DeviceProfileInternalId { get; set; }

        public string? ProtocolInternalId { get; set; }

        public string? ProtocolInstanceAddress { get; set; }

        public string? ApiTypeId { get; set; }

        /// <summary>
        /// A non-nullable value, so it always has a value even when the sender left it out.
        /// </summary>
        public ConnectionStatusEvent ConnectionStatusEvent { get; set; }

        public string? ApiDeviceId { get; set; }

        /// <summary>
        /// Logs every field, including null ones, which show as empty.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(NewDevice)}(DeviceInternalId={DeviceInternalId}, " +
                $"ProtocolAdapterInternalId={ProtocolAdapterInternalId}, " +
                $"DeviceProfileInternalId={DeviceProfileInternalId}, " +
                $"ProtocolInternalId={ProtocolInternalId}, " +
                $"ProtocolInstanceAddress={ProtocolInstanceAddress}, " +
                $"ApiTypeId={ApiTypeId}, " +
                $"ConnectionStatusEvent={ConnectionStatusEvent}, " +
                $"ApiDeviceId={ApiDeviceId})";
        }
    }
}
