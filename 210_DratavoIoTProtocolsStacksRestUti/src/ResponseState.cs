/*
 * Holds the outcome of handling a response: an error flag and message, the raw result text, and a
 * parsed JSON token or XML string.
 */
using Newtonsoft.Json.Linq;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    public class ResponseState
    {
        #region | Properties | 
        public bool IsError { get; set; }
        public string ErrorMsg { get; set; }
        public string Result { get; set; }
        public JToken JsonNode { get; set; }
        public string XmlNode { get; set; }
        #endregion
    }
}
