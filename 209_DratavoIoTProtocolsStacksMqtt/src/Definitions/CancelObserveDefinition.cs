/*
 * Publish-style definition whose constructor tags it with the CancelObserve message type.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Definitions
{
    public class CancelObserveDefinition : PublishDefinition
    {
        public CancelObserveDefinition()
        {
            MessageType = MessageType.CancelObserve;
        }
    }
}
