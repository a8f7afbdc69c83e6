/*
 * Definition for incoming notifications, typed as Notify, holding paths that locate the device id,
 * device type and message tag, plus a topic client-id regex.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Definitions
{
    public class NotifyDefinition : MessageDefinition
    {
        public NotifyDefinition()
        {
            MessageType = MessageType.Notify;
        }

        /// <summary>
        /// Chooses notification, response, device discovery or disconnect processing.
        /// </summary>
        public NotificationProcessingFlag ProcessingFlag { get; set; }
        public string DeviceIdPath { get; set; }
        public string DeviceTypePath { get; set; }
        public string MessageTagPath { get; set; }
        public string MessageTag { get; set; }
        public string TopicClientIdRegex { get; set; }
        public ResponseInterpreter ResponseResult { get; set; }
    }
}
