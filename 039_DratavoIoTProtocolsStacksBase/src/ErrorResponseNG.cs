using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using System;
using System.Reflection;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Protocols.Stacks.Base
{
    /// <summary>
    /// Class to send error responses from a PA to MDM's Msg Parser
    /// </summary>
    public class ErrorResponseNG : InputNG
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(
            MethodBase
                .GetCurrentMethod()
                .DeclaringType);

        /// <summary>
        /// Serialized as "eid"; left null unless one of the errorId overloads is used.
        /// </summary>
        [JsonPropertyName("eid")]
        public string ErrorId { get; set; }

        /// <summary>
        /// Constructor for ErrorResponseNG.
        /// </summary>
        /// <param name="msg">Error message to send to MDM</param>
        /// <param name="logError">Whether to log a message in the error stream or debug</param>
        public ErrorResponseNG(
            string msg,
            bool logError = false)
            : base("Error", PAToMSMessageType.ErrorResponse)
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
        /// Constructor for ErrorResponseNG.
        /// </summary>
        /// <param name="msg">Error message to send to MDM</param>
        /// <param name="connectionStatusEvent">Connection status event</param>
        /// <param name="logError">Whether to log a message in the error stream or debug</param>
        public ErrorResponseNG(
            string msg,
            ConnectionStatusEvent connectionStatusEvent,
            bool logError = false)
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
        /// Constructor for ErrorResponseNG.
        /// </summary>
        /// <param name="msg">Error message to send to MDM</param>
        /// <param name="ex">Exception to log</param>
        public ErrorResponseNG(
            string msg,
            Exception ex)
            : base("Error", PAToMSMessageType.ErrorResponse)
        {
            // This overload always logs at error level together with the exception.
            Log.Error($"Error msg {msg}", ex);

            Resource = msg;
        }

        /// <summary>
        /// Creates the error response with the given error id.
        /// </summary>
        public ErrorResponseNG(string msg, string errorId) : this(msg, false)
        {
            ErrorId = errorId;
        }

        /// <summary>
        /// Creates the error response with the given error id.
        /// </summary>
        /// <param name="connectionStatusEvent">Connection status event</param>
        public ErrorResponseNG(
            string msg,
            string errorId,
            ConnectionStatusEvent connectionStatusEvent)
            : this(msg, connectionStatusEvent, false)
        {
            ErrorId = errorId;
        }
    }
}
