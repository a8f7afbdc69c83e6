/*
 * Mutable result record for a response: an error flag with its message, a result token, and JSON
 * and XML node values.
 */
using Newtonsoft.Json.Linq;

namespace Dratavo.IoT.Protocols.Utilities.PACommon.PayloadParser
{
    public class ResponseState
    {

        public bool IsError
        {
            get;
            set;
        }

        public string ErrorMsg
        {
            get;
            set;
        }

        public JToken Result
        {
            get;
            set;
        }

        public JToken JsonNode
        {
            get;
            set;
        }

        public string XmlNode
        {
            get;
            set;
        }
    }
}
