/*
 * A settable holder of nullable error, success and state-token strings, a response-code flag and
 * an optional ResponseCodeMap, with no logic.
 */
using Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt;

public class ResponseInterpreter
{
    public string? Error { get; set; }

    public string? StateToken { get; set; }

    public string? StateTokenSuccessValue { get; set; }

    public string? Success { get; set; }

    public bool UseResponseCodes { get; set; }

    public ResponseCodeMap? ResponseCodeMap { get; set; }
}
