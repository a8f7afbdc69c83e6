/*
 * Builds a ready-made discovery message definition and holds a set of default OID strings that
 * definitions can reuse.
 */
namespace Dratavo.Connect.Protocols.Stacks.Snmp.Utilities.Definitions
{
    public static class SnmpGenericDefinitions
    {
        /// <summary>
        /// Expression-bodied, so every read returns a new SnmpMessage, and callers may initialize
        /// or change its Payload without affecting later reads. Its device id and type paths reuse
        /// the constants below, and the same two OIDs make up its payload.
        /// </summary>
        public static SnmpMessage GenericDiscoverDevicesDefinition => new()
        {
            Name = "GenericDiscoverDevices",
            DeviceIdPath = DefaultSerialNumberOid,
            DeviceTypePath = DefaultModelNameOid,
            RequestProcessingFlag = RequestProcessingFlag.DiscoverDevices,
            Payload = new()
            {
                new(DefaultSerialNumberOid),
                new(DefaultModelNameOid)
            }
        };

        /// <summary>
        /// Constants are compile-time values, so the property above can use them even though they
        /// are declared after it; SnmpMessage.DeviceIdPath defaults to this same string.
        /// </summary>
        public const string DefaultSerialNumberOid = "1.3.6.1.2.1.47.1.1.1.1.11.0";
        public const string DefaultModelNameOid = "1.3.6.1.2.1.47.1.1.1.1.13.0";
        public const string DefaultSystemDescriptionOid = "1.3.6.1.2.1.1.1.0";
        public const string DefaultSystemUptimeOid = "1.3.6.1.2.1.1.3.0";
        public const string DefaultSystemContactOid = "1.3.6.1.2.1.1.4.0";
        public const string DefaultSystemNameOid = "1.3.6.1.2.1.1.5.0";
        public const string DefaultSystemLocationOid = "1.3.6.1.2.1.1.6.0";
    }
}
