/*
 * Outgoing message definition built from a payload template and its parameters, with a retain flag
 * and the names of linked subscribe definitions for success and error.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Definitions
{
    public class PublishDefinition : MessageDefinition
    {
        public PublishDefinition()
        {
            MessageType = MessageType.Publish;
        }

        public Dictionary<string, string> PayloadParams { get; set; }
        public string PayloadTemplate { get; set; }
        /// <summary>
        /// Defaults to IgnoreMissingFields rather than Strict, the enum's first value.
        /// </summary>
        public PayloadHandlingFlag PayloadHandlingFlag { get; set; } = PayloadHandlingFlag.IgnoreMissingFields;
        public string LinkedSuccessSubscribeDefinition { get; set; }
        public string LinkedErrorSubscribeDefinition { get; set; }
        public bool RetainFlag { get; set; }
        /// <summary>
        /// Without assignment this is Regular, the first enum value.
        /// </summary>
        public RequestProcessingFlag RequestProcessing { get; set; }
    }
}
