/*
 * Two lookups from numeric response code to text, one for success codes and one for error codes.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities
{
    public class ResponseCodeMap
    {
        public Dictionary<int, string> SuccessCodes { get; set; }
        public Dictionary<int, string> ErrorCodes { get; set; }
    }
}
