using System.Linq;
using Dratavo.IoT.Protocols.Stacks.Snmp.Utilities.Definitions;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.Snmp.Utilities
{
    /// <summary>
    /// Message definitions are looked up by id through the base class; this subclass adds lookup by
    /// processing flag.
    /// </summary>
    public class SnmpApi : BaseApiDefinitions<SnmpMessage>
    {
        /// <summary>
        /// Gets or sets the custom SNMP device description for this PA.
        /// </summary>
        /// <remarks>
        /// This property is used as a common placeholder for binding and passing UI input data to knockout view models.
        /// Typically, but not exclusively, its owner is the PA UI template.
        /// </remarks>
        public string SearchNewDevicesCommonDeviceDescription { get; set; }

        /// <summary>
        /// A method for getting SNMP message which has specified RequestProcessingFlag.
        /// </summary>
        /// <param name="flag">A specified RequestProcessingFlag.</param>
        /// <returns>A SNMP message.</returns>
        public SnmpMessage GetMessageDefinition(RequestProcessingFlag flag)
        {
            // When several definitions share a flag, the first one in dictionary enumeration order
            // is returned, and null when none matches.
            return MessageDefinitionsById.Values.FirstOrDefault(def => def.RequestProcessingFlag == flag);
        }
    }
}
