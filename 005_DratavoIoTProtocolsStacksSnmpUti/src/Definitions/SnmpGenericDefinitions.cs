/*
 * Holds dotted OID constants for device and system fields, and builds a generic device-discovery
 * message definition from two of them.
 */
namespace Dratavo.IoT.Protocols.Stacks.Snmp.Utilities.Definitions
{
    public static class SnmpGenericDefinitions
    {
        public const string DefaultSerialNumberOid = "1.3.6.1.2.1.47.1.1.1.1.11.0";
        public const string DefaultModelNameOid = "1.3.6.1.2.1.47.1.1.1.1.13.0";
        public const string DefaultSystemDescriptionOid = "1.3.6.1.2.1.1.1.0";
        public const string DefaultSystemUptimeOid = "1.3.6.1.2.1.1.3.0";
        public const string DefaultSystemContactOid = "1.3.6.1.2.1.1.4.0";
        public const string DefaultSystemNameOid = "1.3.6.1.2.1.1.5.0";
        public const string DefaultSystemLocationOid = "1.3.6.1.2.1.1.6.0";

        /// <summary>
        /// The expression body builds a new SnmpMessage on each read, so a caller may append to its
        /// Payload without touching later reads; DeviceIdPath is already in the payload, so GET
        /// initialization adds nothing.
        /// </summary>
        public static SnmpMessage GenericDiscoverDevicesDefinition => new()
        {
            Name = "GenericDiscoverDevices",
            DeviceIdPath = DefaultSerialNumberOid,
            DeviceTypePath = DefaultModelNameOid,
            RequestProcessingFlag = RequestProcessingFlag.DiscoverDevices,
            Payload =
            [
                new SnmpPayloadData(DefaultSerialNumberOid),
                new SnmpPayloadData(DefaultModelNameOid)
            ]
        };
    }
}
