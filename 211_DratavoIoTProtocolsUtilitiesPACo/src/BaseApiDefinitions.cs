/*
 * Keeps message definitions per API, looked up by message id. The non-generic base declares an
 * abstract generic lookup, and the typed subclass adds a dictionary store plus a lookup that
 * forwards to that abstract method, so each concrete subclass decides how an id is resolved.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.Protocols.Utilities.PACommon
{
    public abstract class BaseApiDefinitions
    {
        public string Id { get; set; }

        public string ApiVersion { get; set; }

        public abstract TMessageDefinition GetMessageDefinition<TMessageDefinition>(string msgId);
    }

    public abstract class BaseApiDefinitions<TMessageDefinition> : BaseApiDefinitions
    {
        public Dictionary<string, TMessageDefinition> MessageDefinitionsById { get; } =
            new Dictionary<string, TMessageDefinition>();

        public void AddMessageDefinition(string msgId, TMessageDefinition msgDef)
        {
            // Dictionary.Add throws on a duplicate msgId or a null key, so each id can be
            // registered only once.
            MessageDefinitionsById.Add(msgId, msgDef);
        }

        public TMessageDefinition GetMessageDefinition(string msgId)
        {
            return GetMessageDefinition<TMessageDefinition>(msgId);
        }
    }
}
