/*
 * Carries one queued Bluetooth message: its ids, payload, operation, an expiry time, and a token
 * for cancelling its handling.
 */
namespace Dratavo.Connect.Simulators.Common.GenericSim
{
    public class BluetoothQueueItem
    {
        public string? MessageId { get; set; }
        public string? Payload { get; set; }
        public string? DeviceId { get; set; }
        public Operation Operation { get; set; }
        public DateTime ExpiryTime { get; set; }
        public CancellationToken CancellationToken { get; set; }
    }
}
