/*
 * Alert payload carrying a text message, an error code or an info code, a connection status event
 * and a bag of extra data. Both JSON libraries are pointed at the parameterless constructor.
 * AdditionalData starts as an empty dictionary however the object is built.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.Common.Definitions
{
    public class PACustomAlertMessage
    {
        public Dictionary<string, object> AdditionalData { get; set; } = new();

        [Newtonsoft.Json.JsonConstructor]
        [System.Text.Json.Serialization.JsonConstructor]
        public PACustomAlertMessage()
        {
        }

        /// <summary>
        /// Only the error code is set here, so InfoCode keeps its enum default. The info-code
        /// overload below mirrors this with ErrorCode left at its default.
        /// </summary>
        public PACustomAlertMessage(string message, Definitions.DataTypes.PAErrorCode paErrorCode, ConnectionStatusEvent connectionStatusEvent)
        {
            Message = message;
            ErrorCode = paErrorCode;
            ConnectionStatusEvent = connectionStatusEvent;
        }

        public PACustomAlertMessage(string message, Definitions.DataTypes.PAInfoCode paInfoCode, ConnectionStatusEvent connectionStatusEvent)
        {
            Message = message;
            InfoCode = paInfoCode;
            ConnectionStatusEvent = connectionStatusEvent;
        }

        public string Message { get; set; }
        public Definitions.DataTypes.PAErrorCode ErrorCode { get; set; }
        public Definitions.DataTypes.PAInfoCode InfoCode { get; set; }
        public ConnectionStatusEvent ConnectionStatusEvent { get; set; }
    }
}
