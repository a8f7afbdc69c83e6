/*
 * Abstract contract for a structured-data parser: it turns text into a JSON token, builds topic
 * and payload strings from parser data objects, and parses a response against a notify definition.
 */
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using Dratavo.IoT.Protocols.Stacks.Mqtt.Definitions;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt.PayloadParser
{
    public abstract class StructuredDataParser
    {
        public const string SETTINGS = "Settings";

        public abstract JToken GetJsonToken(string data);

        public abstract string GetPayload(List<IParserDataObject> objects, PublishDefinition msgDefs);
        public abstract string GetTopic(List<IParserDataObject> objects, string topicTemplate, Dictionary<string, string> topicParams);

        /// <summary>
        /// Returns a ResponseState and, through out parameters, the objects it assigned and the
        /// devices token.
        /// </summary>
        public abstract ResponseState Parse(string response, NotifyDefinition msgDefs, List<IParserDataObject> objects,
            out List<IParserDataObject> assignedObjects, out JToken devices);
    }
}
