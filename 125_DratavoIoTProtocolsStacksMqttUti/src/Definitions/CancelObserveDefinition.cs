/*
 * Turns a publish definition into a cancel-observe message by setting its MessageType when it is
 * constructed.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities.Definitions
{
    public class CancelObserveDefinition : PublishDefinition
    {
        public CancelObserveDefinition()
        {
            MessageType = MessageType.CancelObserve;
        }
    }
}
