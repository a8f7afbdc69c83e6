/*
 * Reports that a protocol adapter registered an API for a protocol instance, along with that API's
 * settings as JSON.
 */
namespace Dratavo.IoT.TransactionEngine.Communication
{
    public class ApiRegistered
    {
        public string? ProtocolAdapterInternalId { get; set; }

        public string? ProtocolInternalId { get; set; }

        public string? ProtocolInstanceAddress { get; set; }

        public string? RegisterAPISettingsJson { get; set; }
    }
}
