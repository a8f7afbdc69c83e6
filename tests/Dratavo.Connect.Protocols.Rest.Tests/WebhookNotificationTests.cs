using System.Collections.Generic;
using System.Text.Json;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Utilities.Messages;
using Xunit;

namespace Dratavo.Connect.Protocols.Rest.Tests;

/// <summary>
/// The webhook receiver turns a vendor's notification body into the adapter's NotificationMsg through the
/// interpreters of the API definition (JSON paths or constants).
/// </summary>
public class WebhookNotificationTests
{
    /// <summary>
    /// The keys are NotificationMsg members. EventType is a constant, and the others are read from
    /// the body by JSON path.
    /// </summary>
    private static readonly Dictionary<string, WhrValueInterpreter> Interpreters = new()
    {
        ["EventId"] = WhrValueInterpreter.JsonPath("$.event.id"),
        ["SubscriberId"] = WhrValueInterpreter.JsonPath("$.subscription"),
        ["DeviceId"] = WhrValueInterpreter.JsonPath("$.event.device.serial"),
        ["EventType"] = WhrValueInterpreter.ConstantValue("Alarm"),
        ["OperationResource"] = WhrValueInterpreter.JsonPath("$.event.data")
    };

    private static NotificationMsg Convert(string body)
    {
        var options = new JsonSerializerOptions();
        options.Converters.Add(new WebhookConverter(Interpreters, "printer-vendor"));
        return JsonSerializer.Deserialize<NotificationMsg>(body, options);
    }

    [Fact]
    public void ANotificationBecomesANotificationMessage()
    {
        // Here subscription becomes SubscriberId, event.id becomes EventId, event.device.serial
        // becomes DeviceId, and the event.data object becomes OperationResource.
        var msg = Convert("""{"subscription":"sub-7","event":{"id":"paper-out","device":{"serial":"ZB123"},"data":{"tray":2}}}""");

        Assert.Equal("paper-out", msg.EventId);
        Assert.Equal("sub-7", msg.SubscriberId);
        Assert.Equal("ZB123", msg.DeviceId);
        Assert.Equal("Alarm", msg.EventType);
        Assert.Equal(2, msg.OperationResource["tray"]!.GetValue<int>());
    }

    /// <summary>
    /// The first body lacks subscription, the second gives event.id as a number, and the third
    /// lacks event.id.
    /// </summary>
    [Theory]
    [InlineData("""{"event":{"id":"paper-out","device":{"serial":"ZB123"},"data":{}}}""")]
    [InlineData("""{"subscription":"sub-7","event":{"id":42,"device":{"serial":"ZB123"},"data":{}}}""")]
    [InlineData("""{"subscription":"sub-7","event":{"device":{"serial":"ZB123"},"data":{}}}""")]
    public void ANotificationWithoutItsRequiredFieldsIsRefused(string body)
    {
        // Refusal means the converter returns null, not that it throws.
        Assert.Null(Convert(body));
    }
}
