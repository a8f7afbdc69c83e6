/*
 * Finds a message definition held by the base class by its processing flag.
 */
using System.Linq;
using Dratavo.IoT.Protocols.Stacks.Onvif.Utilities.Definitions;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.Onvif.Utilities;

public class OnvifApi : BaseApiDefinitions<OnvifMessage>
{
    public OnvifMessage GetMessageDefinition(RequestProcessingFlag flag)
    {
        // Returns the first definition found with the flag, or null if none has it.
        return MessageDefinitionsById.Values.FirstOrDefault(msg => msg.RequestProcessing == flag);
    }
}
