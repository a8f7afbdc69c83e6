/*
 * Splits integer response codes into a success table and an error table, each mapping a code to
 * its text.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities
{
    using System.Collections.Generic;

    public class ResponseCodeMap
    {
        public Dictionary<int, string> SuccessCodes { get; set; }

        public Dictionary<int, string> ErrorCodes { get; set; }
    }
}
