/*
 * Holds an agent ID and a linked-device ID read from JSON, plus three flags derived from which of
 * them are blank. All five are reached by string key through the base parser object's
 * GetObjectValue and TrySetValue lookup, and unknown keys fall through to the base.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;

public class AgentAndLinkedDeviceInfo : BaseParserObject
{
    public override string ParserObjectName => nameof(AgentAndLinkedDeviceInfo);

    [JsonPropertyName("AgentId")]
    public string AgentId { get; set; }

    [JsonPropertyName("LinkedDeviceId")]
    public string LinkedDeviceId { get; set; }

    /// <summary>
    /// True when AgentId is null, empty or whitespace. It can never be true together with
    /// IsLinkedDevice, which needs AgentId set. Example: AgentId "a" and LinkedDeviceId "" give
    /// IsLinkedDevice true and HasLinkedDevice false.
    /// </summary>
    public bool IsAgent => string.IsNullOrWhiteSpace(AgentId);
    public bool IsLinkedDevice => string.IsNullOrWhiteSpace(AgentId) == false && string.IsNullOrWhiteSpace(LinkedDeviceId);
    public bool HasLinkedDevice => string.IsNullOrWhiteSpace(LinkedDeviceId) == false;

    public override object GetObjectValue(string key)
    {
        return key switch
        {
            null => null,
            nameof(AgentId) => AgentId,
            nameof(LinkedDeviceId) => LinkedDeviceId,
            nameof(IsAgent) => IsAgent,
            nameof(IsLinkedDevice) => IsLinkedDevice,
            nameof(HasLinkedDevice) => HasLinkedDevice,
            _ => base.GetObjectValue(key)
        };
    }

    public override bool TrySetValue(string key, string value, bool canAddNewItem = true)
    {
        switch (key)
        {
            case null:
                return false;
            case nameof(IsAgent):
            case nameof(IsLinkedDevice):
            case nameof(HasLinkedDevice):
                // This is a read-only property.
                return false;
            // Stores any string as given, including null or whitespace, which changes the derived
            // flags.
            case nameof(AgentId):
                AgentId = value;
                break;
            case nameof(LinkedDeviceId):
                LinkedDeviceId = value;
                break;
            default:
                return base.TrySetValue(key, value, canAddNewItem);
        }

        return true;
    }
}
