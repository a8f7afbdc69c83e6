using System.Text.Json.Nodes;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions;
using Xunit;

namespace Dratavo.Connect.Protocols.Tests;

public class MqttDataParserTests
{
    [Fact]
    public void ResponseCodeListedAsAnErrorGivesAnErrorState()
    {
        // The state is read from $.code and looked up in the code maps. A code listed as an error
        // gives its text as the error message.
        var definition = new NotifyDefinition
        {
            ETLParams = [],
            ResponseResult = new ResponseInterpreter { UseResponseCodes = true, StateToken = "$.code" },
            ResponseCodes = new ResponseCodeMap { SuccessCodes = new() { [200] = "OK" }, ErrorCodes = new() { [500] = "Printer jammed" } }
        };

        var error = MqttDataParser.Parse(JsonNode.Parse("{\"code\":500}"), definition, [], out _);
        Assert.True(error.IsError);
        Assert.Equal("Printer jammed", error.ErrorMsg);
        // 200 is in the success codes, so it is not an error.
        Assert.False(MqttDataParser.Parse(JsonNode.Parse("{\"code\":200}"), definition, [], out _).IsError);
    }
}
