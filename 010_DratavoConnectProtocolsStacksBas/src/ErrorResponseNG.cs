using System.Reflection;
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;

namespace Dratavo.Connect.Protocols.Stacks.Base
{
    /// <summary>
    /// Error Response.
    /// </summary>
    public class ErrorResponseNG : InputNG
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorResponseNG"/> class.
        /// </summary>
        public ErrorResponseNG(string msg, bool logError = false)
            : base("Error", PAToMSMessageType.ErrorResponse)
        {
            // logError only picks the log level; by default the message is logged at Debug.
            if (logError)
            {
                Log.Error($"Error msg {msg}");
            }
            else
            {
                Log.Debug($"Error msg {msg}");
            }

            // The text goes into Resource. The "Error" name and the ErrorResponse message type
            // come from the base constructor.
            Resource = msg;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorResponseNG"/> class.
        /// </summary>
        public ErrorResponseNG(string msg, ConnectionStatusEvent connectionStatusEvent, bool logError = false)
            : base("Error", connectionStatusEvent, PAToMSMessageType.ErrorResponse)
        {
            if (logError)
            {
                Log.Error($"Error msg {msg}");
            }
            else
            {
                Log.Debug($"Error msg {msg}");
            }

            Resource = msg;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorResponseNG"/> class.
        /// </summary>
        public ErrorResponseNG(string msg, Exception ex)
            : base("Error", PAToMSMessageType.ErrorResponse)
        {
            // This overload always logs at Error, together with the exception.
            Log.Error($"Error msg {msg}", ex);

            Resource = msg;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorResponseNG"/> class.
        /// </summary>
        public ErrorResponseNG(string msg, string errorId)
            : this(msg, logError: false)
        {
            // This chains to the logError: false overload, so messages with error ids are always
            // logged at Debug. ErrorId is serialized as "eid".
            ErrorId = errorId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorResponseNG"/> class.
        /// </summary>
        public ErrorResponseNG(string msg, string errorId, ConnectionStatusEvent connectionStatusEvent)
            : this(msg, connectionStatusEvent, logError: false)
        {
            ErrorId = errorId;
        }

        /// <summary>
        /// Gets the error id.
        /// </summary>
        [JsonPropertyName("eid")]
        public string ErrorId { get; set; }
    }
}
