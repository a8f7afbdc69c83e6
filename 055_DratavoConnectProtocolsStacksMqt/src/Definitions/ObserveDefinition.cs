/*
 * Publish definition variant whose constructor sets the message type to Observe.
 */
namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions
{
    public class ObserveDefinition : PublishDefinition
    {
        public ObserveDefinition()
        {
            MessageType = MessageType.Observe;
        }
    }
}
