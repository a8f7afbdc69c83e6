/*
 * Turns a publish definition into an observe message by setting its MessageType when it is
 * constructed.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities.Definitions
{
    public class ObserveDefinition : PublishDefinition
    {
        public ObserveDefinition()
        {
            MessageType = MessageType.Observe;
        }
    }
}
