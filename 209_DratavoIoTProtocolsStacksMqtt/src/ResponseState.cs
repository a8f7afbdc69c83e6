/*
 * Plain holder for a response's outcome: an error flag and message, the result string, and the
 * response's JSON token or XML text.
 */
using Newtonsoft.Json.Linq;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt
{
    public class ResponseState
    {
        public string ErrorMsg { get; set; }

        public bool IsError { get; set; }

        public JToken JsonNode { get; set; }

        public string Result { get; set; }

        public string XmlNode { get; set; }

        public ResponseState()
        {
        }
    }
}
