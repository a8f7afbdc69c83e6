/*
 * Notify message definition that adds JSON paths, a tag and a regex for reading incoming
 * notifications and extracting devices, on top of the shared topic and ETL settings.
 * MqttDataParser.Parse reads ResponseResult and ResponseCodes to judge a payload. It then uses
 * DeviceIdPath together with DeviceTypePath, or DeviceTypeTemplate alone, to pull out discovered
 * devices.
 */
using Dratavo.Connect.Protocols.Stacks.Base.JsonParser;
using Dratavo.Connect.Protocols.Utilities.PADefinitions;

namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions
{
    public class NotifyDefinition : MessageDefinition, IExtractDevicesJsonConfig
    {
        public NotifyDefinition() : base() //call the base constructor
        {
            // Set in the constructor so the base MessageType agrees with the concrete type without
            // the caller having to set it.
            this.MessageType = MessageType.Notify;
        }
        public NotificationProcessingFlag ProcessingFlag { get; set; }

        public string DeviceIdPath { get; set; }
        public string DeviceTypePath { get; set; }
        public string MessageTagPath { get; set; }
        public string MessageTag { get; set; }
        public string TopicClientIdRegex { get; set; }
        public string FilterableAlertIdPath { get; set; }

        public ResponseInterpreter ResponseResult { get; set; }

        public ResponseCodeMap ResponseCodes { get; set; }

        public DeviceTypeTemplate DeviceTypeTemplate { get; set; }

        /// <summary>
        /// Base fields are compared first, then the flag and the six path and tag strings;
        /// ResponseResult, ResponseCodes and DeviceTypeTemplate take no part in the comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }

            if (!(obj is NotifyDefinition notifyDefinition))
            {
                return false;
            }

            if (notifyDefinition.ProcessingFlag != ProcessingFlag)
            {
                return false;
            }

            if (notifyDefinition.DeviceIdPath != DeviceIdPath)
            {
                return false;
            }

            if (notifyDefinition.DeviceTypePath != DeviceTypePath)
            {
                return false;
            }

            if (notifyDefinition.MessageTagPath != MessageTagPath)
            {
                return false;
            }

            if (notifyDefinition.MessageTag != MessageTag)
            {
                return false;
            }

            if (notifyDefinition.TopicClientIdRegex != TopicClientIdRegex)
            {
                return false;
            }

            if (notifyDefinition.FilterableAlertIdPath != FilterableAlertIdPath)
            {
                return false;
            }

            return true;
        }
    }
}
