/*
 * Five message kinds; SubscribeDefinition's constructor assigns the Subscribe value.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities.Definitions
{
    public enum MessageType
    {
        Publish,
        Subscribe,
        Observe,
        CancelObserve,
        Notify
    }
}
