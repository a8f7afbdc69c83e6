/*
 * Builds adapter control messages whose MessageId names the kind of message (subscribe,
 * unsubscribe, error, success, notify and so on), optionally carrying a notification, free text
 * and the API id and instance address. The constructor is private, so the code here creates
 * instances only through the two static factories, and CreateNotificationMsg goes through
 * CreateControlMsg with the notify id.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Protocols.Utilities.Messages
{
    public class AdapterMessage
    {
        public const string SUBSCRIBEMSG = "Subscribe";
        public const string UNSUBSCRIBEMSG = "Unsubscribe";
        public const string ERRORMSG = "Error";
        public const string SUCCESSMSG = "Success";
        public const string NOTIFYMSG = "Notify";
        public const string SUBSCRIBER = "subscriber_id";
        public const string ACCESSTOKEN = "access_token";
        public const string ADAPTERINSTANCE = "pa_instance_id";
        public const string DEPLOYCERT = "DeployCertificate";

        private AdapterMessage()
        {
        }

        [JsonInclude]
        public string MessageId { get; private set; }

        [JsonInclude]
        public string Message { get; private set; }

        [JsonInclude]
        public NotificationMsg Notification { get; private set; }

        // Extended Addons Attributes
        public string ApiId { get; init; }
        public string ApiInstanceAddress { get; init; }

        public static AdapterMessage CreateNotificationMsg(NotificationMsg msg, string apiId, string apiInstanceAddress)
        {
            // A null notification yields null rather than a notify message with no payload.
            return msg != null ? CreateControlMsg(NOTIFYMSG, msg, apiId, apiInstanceAddress) : null;
        }

        public static AdapterMessage CreateControlMsg(string msgId, NotificationMsg msg, string apiId, string apiInstanceAddress, string message = null)
        {
            // A null or empty id returns null, so callers must check the result:
            // CreateControlMsg("", msg, a, b) gives null even with a valid msg.
            return string.IsNullOrEmpty(msgId) ? null :
                 new AdapterMessage { MessageId = msgId, Notification = msg, Message = message, ApiId = apiId, ApiInstanceAddress = apiInstanceAddress };
        }
    }
}
