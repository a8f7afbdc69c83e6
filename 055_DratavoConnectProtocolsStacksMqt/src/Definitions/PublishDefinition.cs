using Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser;
using System.Collections.Generic;


namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions
{
    /// <summary>
    /// Publish settings for one message; the constructor fixes MessageType to Publish so the shared
    /// base handling can tell it apart from subscriptions.
    /// </summary>
    public class PublishDefinition : MessageDefinition
    {
        /// <summary>
        /// Represents a dictionary of parameters that can be used to populate a payload template.
        /// </summary>
        public Dictionary<string, string> PayloadParams { get; set; }
        /// <summary>
        /// Represents a string template of payload that can be populated with parameters.
        /// </summary>
        public string PayloadTemplate { get; set; }
        /// <summary>
        /// Represents a flag indicating whether the payload handling should be simple or JSON-based.
        /// </summary>
        public PayloadHandlingFlag PayloadHandlingFlag { get; set; } = PayloadHandlingFlag.Strict;
        public string LinkedSuccessSubscribeDefinition { get; set; }
        public string LinkedErrorSubscribeDefinition { get; set; }
        /// <summary>
        /// Gets or sets a flag indicating whether the message must be retained in cluster.
        /// </summary>
        public bool RetainFlag { get; set; }
        public RequestProcessingFlag RequestProcessing { get; set; }
        /// <summary>
        /// Publish defaults to QoS 2, so a definition that never sets it asks for exactly-once
        /// delivery.
        /// </summary>
        public override int QOS { get; set; } = 2;

        public PublishDefinition()
        {
            MessageType = MessageType.Publish;
        }

        public override bool Equals(object? obj)
        {
            // The base comparison runs first, so only the publish-specific fields are checked here
            // once the shared ones already match.
            bool mainCheck = base.Equals(obj);
            if (!mainCheck)
            {
                return false;
            }

            if (obj is not PublishDefinition)
            {
                return false;
            }
            PublishDefinition def = (PublishDefinition)obj;
            if (def.PayloadTemplate != PayloadTemplate)
            {
                return false;
            }
            if (def.PayloadHandlingFlag != PayloadHandlingFlag)
            {
                return false;
            }
            // LinkedErrorSubscribeDefinition and QOS are not compared, so two definitions
            // differing only in those count as equal.
            if (def.LinkedSuccessSubscribeDefinition != LinkedSuccessSubscribeDefinition)
            {
                return false;
            }
            if (def.RetainFlag != RetainFlag)
            {
                return false;
            }
            if (def.RequestProcessing != RequestProcessing)
            {
                return false;
            }
            // Payload parameters are compared last, through DictsEqual from the base class.
            if(!DictsEqual(def.PayloadParams, PayloadParams))
            {
                return false;
            }
            return true;
        }
    }
}
