/*
 * Holds an agent id and a linked-device id read from JSON, derives three flags from which of them
 * are blank, and exposes all five through the string-keyed read and write of the parser-object
 * base.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Protocols.Stacks.Base.ParserObjects
{
    public class AgentAndLinkedDeviceInfo : BaseParserObject
    {
        public override string ParserObjectName => "AgentAndLinkedDeviceInfo";

        [JsonPropertyName("AgentId")]
        public string? AgentId { get; set; } 
        [JsonPropertyName("LinkedDeviceId")]
        public string? LinkedDeviceId { get; set; }

        /// <summary>
        /// True when AgentId is null, empty or whitespace; LinkedDeviceId is not consulted.
        /// </summary>
        public bool IsAgent => string.IsNullOrWhiteSpace(AgentId);

        /// <summary>
        /// True only when AgentId is non-blank and LinkedDeviceId is blank, e.g. AgentId "a" with
        /// LinkedDeviceId null gives true, while adding LinkedDeviceId "b" gives false.
        /// </summary>
        public bool IsLinkedDevice => !string.IsNullOrWhiteSpace(AgentId) && string.IsNullOrWhiteSpace(LinkedDeviceId);
        
        public bool HasLinkedDevice => !string.IsNullOrWhiteSpace(LinkedDeviceId);

        /// <summary>
        /// Keys match property names through nameof; any other key falls through to the base lookup
        /// of additional items.
        /// </summary>
        public override object? GetObjectValue(string key)
        {
            object? 
                item = key switch
                       {
                           nameof(AgentId) => AgentId,
                           nameof(LinkedDeviceId) => LinkedDeviceId,
                           nameof(IsAgent) => IsAgent,
                           nameof(IsLinkedDevice) => IsLinkedDevice,
                           nameof(HasLinkedDevice) => HasLinkedDevice,
                           _ => base.GetObjectValue(key)
                       };
            return item;
        }
        
        public override bool TrySetValue(string key, string? value, bool canAddNewItem = true)
        {
            switch (key)
            {
                case nameof(AgentId):
                    AgentId = value;
                    break;
                case nameof(LinkedDeviceId):
                    LinkedDeviceId = value;
                    break;
                
                // Derived flags cannot be set, so these keys report failure instead of being
                // stored as additional items.
                case nameof(IsAgent):
                case nameof(IsLinkedDevice):
                case nameof(HasLinkedDevice):
                    return false;
                
                default:
                    return base.TrySetValue(key, value, canAddNewItem);
            }
            return true;
        }
    }
}
