/*
 * Describes an outgoing publish message: a payload template with its parameters, the retain flag,
 * request handling, and the names of subscribe definitions linked for success and error.
 * ObserveDefinition and CancelObserveDefinition build on it and change only MessageType.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities.Definitions
{
    using System.Collections.Generic;
    using Dratavo.IoT.Protocols.Utilities.PACommon.PayloadParser;

    public class PublishDefinition : MessageDefinition
    {
        public PublishDefinition()
        {
            MessageType = MessageType.Publish;
        }

        public PayloadHandlingFlag PayloadHandlingFlag { get; set; } = PayloadHandlingFlag.None;

        /// <summary>
        /// Overrides the base QoS, so a publish definition reads 2 unless it is set, where the base
        /// reads 1.
        /// </summary>
        public override int QOS { get; set; } = 2;

        public Dictionary<string, string> PayloadParams { get; set; }

        public string PayloadTemplate { get; set; }

        /// <summary>
        /// These two names point to other definitions by name, not by reference.
        /// </summary>
        public string LinkedSuccessSubscribeDefinition { get; set; }

        public string LinkedErrorSubscribeDefinition { get; set; }

        public bool RetainFlag { get; set; }

        public RequestProcessingFlag RequestProcessing { get; set; }

        /// <summary>
        /// Runs the base comparison first. Beyond it, only PayloadTemplate, PayloadHandlingFlag,
        /// LinkedSuccessSubscribeDefinition, RetainFlag, RequestProcessing and PayloadParams are
        /// compared, so LinkedErrorSubscribeDefinition does not affect equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }

            if (obj is not PublishDefinition)
            {
                return false;
            }

            var item = (PublishDefinition)obj;
            if (item.PayloadTemplate != PayloadTemplate)
            {
                return false;
            }

            if (item.PayloadHandlingFlag != PayloadHandlingFlag)
            {
                return false;
            }

            if (item.LinkedSuccessSubscribeDefinition != LinkedSuccessSubscribeDefinition)
            {
                return false;
            }

            if (item.RetainFlag != RetainFlag)
            {
                return false;
            }

            if (item.RequestProcessing != RequestProcessing)
            {
                return false;
            }

            if (!DictsEqual(item.PayloadParams, PayloadParams))
            {
                return false;
            }

            return true;
        }
    }
}
