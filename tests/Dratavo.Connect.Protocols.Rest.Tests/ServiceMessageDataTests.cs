using System.Text.Json;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Xunit;

namespace Dratavo.Connect.Protocols.Rest.Tests;

/// <summary>
/// The data a webhook subscription request is built from (ServiceMessageParserDataObject) as JSON.
/// </summary>
public class ServiceMessageDataTests
{
    [Fact]
    public void SubscriptionDataWithoutACallbackUrlSerializes()
    {
        var data = new ServiceMessageParserDataObject { AccessToken = "hook-token" };

        var json = JsonSerializer.Serialize(data);

        Assert.Contains("\"AccessToken\":\"hook-token\"", json);
    }
}
