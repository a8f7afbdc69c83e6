/*
 * Base shape shared by every message definition: a name, a topic template with its parameters, a
 * content type defaulting to JSON and a QOS defaulting to 1.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Definitions
{
    public abstract class MessageDefinition
    {
        public string ContentType { get; set; } = "application/json";
        public Dictionary<string, string> ETLParams { get; set; }
        /// <summary>
        /// The subclass constructors overwrite this, so it matches the concrete type.
        /// </summary>
        public MessageType MessageType { get; set; }
        public string Name { get; set; }
        public int QOS { get; set; } = 1;
        public Dictionary<string, string> TopicParams { get; set; }
        public string TopicTemplate { get; set; }
    }
}
