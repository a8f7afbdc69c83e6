/*
 * Describes a set of API message definitions keyed by message id, along with an id, an API version
 * and rate limiting options. The non-generic base lets a caller ask for a definition by id and by
 * the type it wants without knowing the stored type. The generic subclass keeps the dictionary and
 * answers both the typed and untyped lookups from it.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dratavo.Connect.Protocols.Utilities.PACommon.RateLimiting;

namespace Dratavo.Connect.Protocols.Utilities.PACommon
{
    public abstract class BaseApiDefinitions
    {
        public string Id { get; set; }
        public string ApiVersion { get; set; }
        public BaseRateLimitingOptions RateLimitingOptions { get; set; }
        public abstract TMessageDefinition GetMessageDefinition<TMessageDefinition>(string msgId);
    }

    public abstract class BaseApiDefinitions<TMessageDefinition> : BaseApiDefinitions
    {
        /// <summary>
        /// With Populate, the deserializer fills this existing get-only dictionary instead of
        /// needing a setter to replace it.
        /// </summary>
        [JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
        public Dictionary<string, TMessageDefinition> MessageDefinitionsById { get; } = new();

        public void AddMessageDefinition(string msgId, TMessageDefinition msgDef)
        {
            // Dictionary.Add throws on a duplicate id, so each message id can be registered only
            // once.
            MessageDefinitionsById.Add(msgId, msgDef);
        }

        /// <summary>
        /// The one lookup of all definition kinds: the definition stored under the id, when it is of the asked type.
        /// </summary>
        public override TDefinition GetMessageDefinition<TDefinition>(string msgId)
        {
            return msgId != null && MessageDefinitionsById.TryGetValue(msgId, out var msgDef) && msgDef is TDefinition definition ? definition : default;
        }

        public TMessageDefinition GetMessageDefinition(string msgId)
        {
            return GetMessageDefinition<TMessageDefinition>(msgId);
        }
    }
}
