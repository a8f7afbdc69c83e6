/*
 * Byte-sized Slack message kinds: raw, common or devices-related.
 */
namespace Dratavo.IoT.ManagementServer.Services.Messaging;

public enum SlackMessageTypes : byte
{
    RawMessage,
    Common,
    DevicesRelated
}
