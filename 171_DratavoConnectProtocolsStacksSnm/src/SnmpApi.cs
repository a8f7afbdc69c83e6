/*
 * Extends the generic API definitions for SnmpMessage with a lookup of a definition by its request
 * processing flag.
 */
using Dratavo.Connect.Protocols.Stacks.Snmp.Utilities.Definitions;
using Dratavo.Connect.Protocols.Utilities.PACommon;

namespace Dratavo.Connect.Protocols.Stacks.Snmp.Utilities;

public class SnmpApi : BaseApiDefinitions<SnmpMessage>
{
    public string? SearchNewDevicesCommonDeviceDescription { get; set; }

    public SnmpMessage GetMessageDefinition(RequestProcessingFlag flag)
    {
        // Returns the first matching definition in the collection's enumeration order, or null
        // when none matches.
        return MessageDefinitionsById.Values.FirstOrDefault(def => def.RequestProcessingFlag == flag);
    }
}
