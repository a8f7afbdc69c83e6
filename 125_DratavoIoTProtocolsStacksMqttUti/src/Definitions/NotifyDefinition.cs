/*
 * Describes an incoming notification message. It holds the JSON paths and tag used to recognise
 * the message and to pull device data from it, and it settles success or error through
 * ResponseResult and ResponseCodes. MqttDataParser.Parse reads these fields. It extracts devices
 * when DeviceIdPath and DeviceTypePath are both set, or when DeviceTypeTemplate is present.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities.Definitions
{
    using Dratavo.IoT.Protocols.Stacks.Base.JsonParser;
    using Dratavo.IoT.Protocols.Utilities.PADefinitions;

    public class NotifyDefinition : MessageDefinition, IExtractDevicesJsonConfig
    {
        public NotifyDefinition()
        {
            MessageType = MessageType.Notify;
        }

        public string DeviceIdPath { get; set; }

        public string DeviceTypePath { get; set; }

        public string MessageTagPath { get; set; }

        public string MessageTag { get; set; }

        public string TopicClientIdRegex { get; set; }

        public string FilterableAlertIdPath { get; set; }

        public NotificationProcessingFlag ProcessingFlag { get; set; }

        /// <summary>
        /// When this is null, Parse builds an interpreter with no tokens and UseResponseCodes
        /// false. Response codes are then off.
        /// </summary>
        public ResponseInterpreter ResponseResult { get; set; }

        /// <summary>
        /// Read only when ResponseResult has UseResponseCodes set and a StateToken. In that case it
        /// and both of its dictionaries must be non-null.
        /// </summary>
        public ResponseCodeMap ResponseCodes { get; set; }

        public DeviceTypeTemplate DeviceTypeTemplate { get; set; }

        /// <summary>
        /// Runs the base comparison first. After it, only ProcessingFlag and the six notify string
        /// fields are compared. ResponseResult, ResponseCodes and DeviceTypeTemplate do not take
        /// part in equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }

            if (obj is not NotifyDefinition)
            {
                return false;
            }

            var item = (NotifyDefinition)obj;
            if (item.ProcessingFlag != ProcessingFlag)
            {
                return false;
            }

            if (item.DeviceIdPath != DeviceIdPath)
            {
                return false;
            }

            if (item.DeviceTypePath != DeviceTypePath)
            {
                return false;
            }

            if (item.MessageTagPath != MessageTagPath)
            {
                return false;
            }

            if (item.MessageTag != MessageTag)
            {
                return false;
            }

            if (item.TopicClientIdRegex != TopicClientIdRegex)
            {
                return false;
            }

            if (item.FilterableAlertIdPath != FilterableAlertIdPath)
            {
                return false;
            }

            return true;
        }
    }
}
