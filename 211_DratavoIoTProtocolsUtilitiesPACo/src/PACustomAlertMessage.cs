/*
 * Alert payload with message text, an error or info code and a dictionary of extra values.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Dratavo.IoT.Common.Definitions.DataTypes;

namespace Dratavo.IoT.Protocols.Utilities.PACommon
{
    public class PACustomAlertMessage
    {
        [JsonConstructor]
        public PACustomAlertMessage()
        {
        }

        #region Constructors

        /// <summary>
        /// Sets only ErrorCode, so InfoCode keeps its enum default value.
        /// </summary>
        public PACustomAlertMessage(string message, PAErrorCode paErrorCode)
        {
            Message = message;
            ErrorCode = paErrorCode;
        }

        /// <summary>
        /// Sets only InfoCode, so ErrorCode keeps its enum default value.
        /// </summary>
        public PACustomAlertMessage(string message, PAInfoCode paInfoCode)
        {
            Message = message;
            InfoCode = paInfoCode;
        }

        #endregion

        #region Fields

        public string Message { get; set; }

        public PAErrorCode ErrorCode { get; set; }

        public PAInfoCode InfoCode { get; set; }

        /// <summary>
        /// This is intentionally not readonly so that it can be properly deserialized into a dictionary
        /// </summary>
        public Dictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();

        #endregion
    }
}
