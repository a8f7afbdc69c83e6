namespace Dratavo.IoT.Protocols.Utilities.Messages
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;

    /// <summary>
    /// AdapterMessage - property/methods to create control msg and notification msg.
    /// </summary>
    public class AdapterMessage
    {
        /// <summary>
        /// Subscribe
        /// </summary>
        public const string SUBSCRIBEMSG = "Subscribe";

        /// <summary>
        /// Unsubscribe
        /// </summary>
        public const string UNSUBSCRIBEMSG = "Unsubscribe";

        /// <summary>
        /// Error
        /// </summary>
        public const string ERRORMSG = "Error";

        /// <summary>
        /// Success
        /// </summary>
        public const string SUCCESSMSG = "Success";

        /// <summary>
        /// Notify
        /// </summary>
        public const string NOTIFYMSG = "Notify";

        /// <summary>
        /// Subscriber ID
        /// </summary>
        public const string SUBSCRIBER = "subscriber_id";

        /// <summary>
        /// Access token information
        /// </summary>
        public const string ACCESSTOKEN = "access_token";

        /// <summary>
        /// Adapter instance information.
        /// </summary>
        public const string ADAPTERINSTANCE = "pa_instance_id";

        /// <summary>
        /// DeployCertificate
        /// </summary>
        public const string DEPLOYCERT = "DeployCertificate";

        /// <summary>
        /// [JsonConstructor] constructor.
        /// </summary>
        /// <param name="messageId">message id.</param>
        /// <param name="data">data.</param>
        /// <param name="message">message.</param>
        [JsonConstructor]
        public AdapterMessage(string messageId, JToken data, string message)
        {
            // Deserialization runs through this constructor, so a payload without a message id
            // fails here rather than yielding a message with no id.
            if (string.IsNullOrEmpty(messageId))
            {
                // The text is passed as the parameter name, not as the exception message, so it
                // shows up as ParamName.
                throw new ArgumentNullException("messageId is null or empty");
            }

            this.MessageId = messageId;
            // Data and message may be null; only the id is required.
            this.Data = data;
            this.Message = message;
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="AdapterMessage"/> class from being created.
        /// </summary>
        private AdapterMessage()
        {
        }

        /// <summary>
        /// Gets message id.
        /// </summary>
        public string MessageId { get; private set; }

        /// <summary>
        /// Gets message.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Gets data.
        /// </summary>
        public JToken Data { get; private set; }

        /// <summary>
        /// Create notification message
        /// </summary>
        /// <param name="data">data to be sent across notification message.</param>
        /// <returns>A notification message constructed.</returns>
        public static AdapterMessage CreateNotificationMsg(JToken data)
        {
            // A null payload gives no notification at all, so callers must check for a null result
            // before sending.
            if (data != null)
            {
                // A notification is a control message whose id is always "Notify" and whose
                // message text is left null.
                return CreateControlMsg(NOTIFYMSG, data);
            }

            return null;
        }

        /// <summary>
        ///  Create control message.
        /// </summary>
        /// <param name="msgId">Message Id to be sent across control message.</param>
        /// <param name="data">Data to be sent across control message.</param>
        /// <param name="message">Message</param>
        public static AdapterMessage CreateControlMsg(string msgId, JToken data, string message = null)
        {
            // Unlike the public constructor, an empty id returns null here instead of throwing, so
            // callers must handle a null result.
            if (string.IsNullOrEmpty(msgId))
            {
                return null;
            }

            // The private constructor lets this skip the constructor's throw; the id is already
            // checked above.
            return new AdapterMessage { MessageId = msgId, Data = data, Message = message };
        }
    }
}
