/*
 * Publish definition variant that only sets its message type to CancelObserve when constructed.
 */
namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions
{
    public class CancelObserveDefinition : PublishDefinition
    {
        public CancelObserveDefinition()
        {
            MessageType = MessageType.CancelObserve;
        }
    }
}
