/*
 * Finds the message definition whose RequestProcessing flag matches a requested one, searching
 * definitions held by the base class.
 */
using Dratavo.Connect.Protocols.Stacks.Onvif.Utilities.Definitions;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using System.Linq;

namespace Dratavo.Connect.Protocols.Stacks.Onvif.Utilities
{
    public class OnvifApi : BaseApiDefinitions<OnvifMessage>
    {
        public OnvifMessage GetMessageDefinition(RequestProcessingFlag flag)
        {
            // Null when nothing matches; alias flags such as InitialInfo equal Discover, so both
            // return the same definition.
            return this.MessageDefinitionsById.Values.FirstOrDefault(msg => msg.RequestProcessing == flag);
        }
    }
}
