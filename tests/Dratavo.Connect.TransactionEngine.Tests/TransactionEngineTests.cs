using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.TransactionEngine.Communication;
using Xunit;

namespace Dratavo.Connect.TransactionEngine.Tests;

/// <summary>
/// The engine's jobs, from the management server's messages to the adapter's wire and back. Each
/// test uses its own request ids, since the engine is shared.
/// </summary>
public class TransactionEngineTests(EngineFixture engine) : IClassFixture<EngineFixture>
{
    [Fact]
    public void DeviceActionRunsTheDefinitionBlocksAndTheDeviceResponseCompletesIt()
    {
        engine.FromServer(DeviceAction(101));

        // The send block of RebootPrinter goes to the adapter with the device's ids.
        var request = engine.ToAdapter("Reboot", 101);
        // The did, pid and rid values come from DeviceAction: device id, protocol id and instance
        // address.
        Assert.Equal(("dev-1", EngineFixture.ProtocolId, "10.0.0.5"), ((string)request["did"], (string)request["pid"], (string)request["rid"]));

        // Its receive block takes the Status answer into the device state, and the transaction ends.
        engine.Answer(request, "Status", "{\"serial\":\"SN-42\"}");
        var response = engine.ActionResponse(101);
        Assert.True(response.Success);
        // The receive block stores the answer field serial under the property key info#serial.
        Assert.Equal("SN-42", response.DeviceState.Properties["info#serial"].Value);
        Assert.Equal("dev-1", response.DeviceInternalId);
    }

    [Fact]
    public void DeviceActionWithoutAnAnswerFailsWhenTheReceiveTimesOut()
    {
        engine.FromServer(DeviceAction(102));
        engine.ToAdapter("Reboot", 102);

        // No answer is sent, so the response only comes once the engine's receive times out. That
        // timeout must be shorter than the 20 s Take window.
        var response = engine.ActionResponse(102);
        Assert.False(response.Success);
        Assert.Equal((uint)ErrorCodes.ReceivedUnknown, response.ErrorCode);
    }

    [Fact]
    public void ProtocolActionReachesTheAdapterWithItsInput()
    {
        // Cloned before its input is changed, since Protocol is shared by every test in the class.
        var action = engine.Protocol.ProtocolProfile.Actions["RebootAll"].Clone();
        action.Inputs["delaySeconds"].Values = new ListOfValues { Value = ["7"] };
        engine.FromServer(new IncomingTransactionEngineMessage
        {
            ProtocolAction = new ProtocolActionInvocation
            {
                Action = action, ProtocolId = EngineFixture.ProtocolId, ProtocolAdapterId = EngineFixture.AdapterId,
                RequestId = 201, ActionTrackingInfo = new ActionTrackingInfo { ActionTrackingFlag = ActionTrackingFlag.UserAction }
            }
        });

        // The input given as the string "7" must reach the adapter body as the number 7.
        Assert.Equal(7, (int)engine.ToAdapter("Reboot", 201)["body"]["delay"]);
        Assert.True(engine.ActionResponse(201).Success);
    }

    [Theory]
    [InlineData(301, "true", true)]
    [InlineData(302, "false", false)]
    public void FieldSwitchOfTheAnswerPicksTheBlockAction(uint requestId, string passed, bool success)
    {
        // Both cases send the same SelfTest request. Only the passed field of the answer decides
        // the outcome.
        engine.FromServer(ProtocolAction("SelfTestAll", requestId));
        engine.Answer(engine.ToAdapter("SelfTest", requestId), "SelfTestResult", $"{{\"passed\":{passed}}}");

        var response = engine.ActionResponse(requestId);
        Assert.Equal(success, response.Success);
        // A successful response carries error code 0.
        Assert.Equal(success ? 0u : (uint)ErrorCodes.NoResponseReceivedFromDevice, response.ErrorCode);
    }

    [Fact]
    public void NumericFieldSwitchReadsADecimalPointUnderACommaCulture()
    {
        // DefaultThreadCurrentCulture reaches threads that set no culture of their own. It is
        // restored in finally because the engine is shared with the other tests.
        var culture = CultureInfo.DefaultThreadCurrentCulture;
        CultureInfo.DefaultThreadCurrentCulture = TypedPropertyCollectionTests.CommaCulture;
        try
        {
            engine.FromServer(ProtocolAction("TonerCheckAll", 303));
            // 0.5 must be read as one half, not rejected under the comma culture.
            engine.Answer(engine.ToAdapter("SelfTest", 303), "TonerLevel", "{\"level\":0.5}");
            Assert.True(engine.ActionResponse(303).Success);
        }
        finally
        {
            CultureInfo.DefaultThreadCurrentCulture = culture;
        }
    }

    [Fact]
    public void AdapterHealthStateAnswersTheServersHealthAction()
    {
        engine.FromServer(new IncomingTransactionEngineMessage
        {
            ProtocolAdapterAction = new ProtocolAdapterActionInvocation
            {
                Action = engine.Protocol.ProtocolProfile.Actions["GetHealthState"], ProtocolAdapterId = EngineFixture.AdapterId,
                RequestId = 401, ActionTrackingInfo = new ActionTrackingInfo()
            }
        });
        // The answer nests its state under Resource. The server receives only that inner object as
        // HealthCheckStateResponse.
        engine.Answer(engine.ToAdapter("GetHealthState", 401), "HealthState", "{\"Resource\":{\"healthy\":true}}");

        var health = engine.ToServer(m => m.ProtocolAdapterHealthCheckState?.RequestId == 401).ProtocolAdapterHealthCheckState;
        Assert.Equal(EngineFixture.AdapterId, health.ProtocolAdapterInternalId);
        Assert.True((bool)health.HealthCheckStateResponse["healthy"]);
    }

    [Fact]
    public void NewDevicesFromTheAdapterReachTheServerWithTheirProfile()
    {
        // Messages the adapter starts carry request ids above the server's range.
        engine.FromAdapter("NewDevices", 3_000_000_001,
            "{\"Devices\":[{\"id\":\"dev-7\",\"type\":\"ZT410\",\"apiDeviceId\":\"api-7\"},{\"id\":\"dev-8\",\"type\":\"unknown\"}]}",
            protocolId: EngineFixture.ProtocolId, instanceId: "10.0.0.7");

        // Single: the device of type unknown maps to no profile and is left out. Only ZT410
        // becomes Printer.
        var device = Assert.Single(engine.ToServer(m => m.NewDevices != null).NewDevices.Devices);
        Assert.Equal(("dev-7", "Printer", "api-7", EngineFixture.AdapterId, "10.0.0.7"),
            (device.DeviceInternalId, device.DeviceProfileInternalId, device.ApiDeviceId, device.ProtocolAdapterInternalId, device.ProtocolInstanceAddress));
    }

    /// <summary>
    /// 2_147_483_648 is int.MaxValue + 1, the first id in the adapters' range.
    /// </summary>
    [Theory]
    [InlineData(2_147_483_648u, "info#reboot", ErrorCodes.INVALID_REQUEST_ID)] // ids above int.MaxValue belong to the adapters
    [InlineData(501u, "info#shutdown", ErrorCodes.INVALID_TRANSACTION)] // no transaction of the device type
    public void InvalidDeviceActionIsAnsweredWithItsErrorCode(uint requestId, string actionId, ErrorCodes expected)
    {
        var message = DeviceAction(requestId);
        // Only the action id changes; the device, profile and protocol stay valid.
        message.DeviceAction.Action.Id = actionId;
        engine.FromServer(message);

        var response = engine.ActionResponse(requestId);
        Assert.False(response.Success);
        Assert.Equal((uint)expected, response.ErrorCode);
    }

    private IncomingTransactionEngineMessage DeviceAction(uint requestId)
    {
        // The loaded protocol must define a Printer device profile, or every device action test
        // fails here.
        Assert.True(engine.Protocol.TryGetDeviceProfile("Printer", out var printer));
        return new IncomingTransactionEngineMessage
        {
            DeviceAction = new DeviceActionInvocation
            {
                Devices = [new DeviceIdentificationInfo { DeviceInternalId = "dev-1", ProtocolAdapterInternalId = EngineFixture.AdapterId, ProtocolInstanceAddress = "10.0.0.5" }],
                RequestIds = [requestId],
                Action = printer.Actions["info#reboot"].Clone(),
                DeviceProfileInternalId = "Printer",
                ProtocolInternalId = EngineFixture.ProtocolId,
                ActionTrackingInfo = new ActionTrackingInfo { ActionTrackingFlag = ActionTrackingFlag.UserAction }
            }
        };
    }

    private IncomingTransactionEngineMessage ProtocolAction(string actionId, uint requestId) => new()
    {
        ProtocolAction = new ProtocolActionInvocation
        {
            Action = engine.Protocol.ProtocolProfile.Actions[actionId], ProtocolId = EngineFixture.ProtocolId,
            ProtocolAdapterId = EngineFixture.AdapterId, RequestId = requestId, ActionTrackingInfo = new ActionTrackingInfo()
        }
    };
}
