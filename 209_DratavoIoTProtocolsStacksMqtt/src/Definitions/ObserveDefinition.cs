/*
 * Publish-style definition whose constructor marks it as an Observe message.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Definitions
{
    public class ObserveDefinition : PublishDefinition
    {
        public ObserveDefinition()
        {
            MessageType = MessageType.Observe;
        }
    }
}
