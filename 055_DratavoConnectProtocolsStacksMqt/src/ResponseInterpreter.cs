/*
 * JSONPath expressions and flags that tell MqttDataParser how to decide whether a response
 * succeeded and what its result is.
 */
namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities
{
    public class ResponseInterpreter
    {
        public string Error { get; set; }

        public string StateToken { get; set; }

        public string StateTokenSuccessValue { get; set; }

        public string Success { get; set; }

        public bool UseResponseCodes { get; set; }

        public ResponseCodeMap ResponseCodeMap { get; set; }
    }
}
