/*
 * Simulates an Epson-style printer backend that keeps simulated printers and one PIC agent in
 * memory. It serves them as JSON for discovery and lookup. Subscriptions, agent registration and
 * settings-change results are passed on to the injected channel service. InitPic must run first so
 * the agent ID used by GetPic, DiscoverDevices and registration is set. Settings changes are
 * acknowledged at once, applied in the background, and reported later under the caller's operation
 * ID.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.Simulators.GenericThermal.Helpers;
using Dratavo.Connect.Simulators.GenericThermal.Models.Bodies;
using Dratavo.Connect.Simulators.GenericThermal.Models.Epson;

namespace Dratavo.Connect.Simulators.GenericThermal.Services;

public class EpsonService(IChannelService channelService) : IEpsonService
{
    private static readonly ILogger Logger = Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);
    
    /// <summary>
    /// Keyed by each printer's serial number; DiscoverDevices caps growth at 255 entries, matching
    /// the initial capacity.
    /// </summary>
    private readonly Dictionary<string, EpsonDeviceState> _devices = new(255);
    private readonly EpsonPicState PIC = new();

    public void InitPic(string PicSerialNumber)
    {
        this.PIC.PICAgentID = PicSerialNumber;
    }

    public async Task<JsonNode> SubscribeAsync(EpsonSubscribeBody body, CancellationToken cancellationToken)
    {
        var subscribeBody = new SubscribeBody { accessToken = body.accessToken, callbackUrl = body.callbackUrl, protocol = Protocol.epson };
        var response = await channelService.SubscribeAsync(subscribeBody, 1, cancellationToken);
        return JsonSerializer.SerializeToNode(new
        {
            result = new
            {
                success = true,
                subscriberUuid = response.subscriberUuid,
            }
        })!;
    }

    public JsonNode DiscoverDevices(string id)
    {
        // Each call adds five printers while the count is at most 250: the 50th call brings it to
        // 250, the 51st to 255, and later calls add none.
        if (_devices.Count <= 250)
        {
            var deviceFactory = new EpsonDeviceFactory();
            for (var k = 0; k < 5; k++)
            {
                var printer = deviceFactory.CreateDevice();
                _devices.Add(printer.General.SerialNumber, printer);
            }
        }

        var listDevice = new { AllDevices = new List<DeviceInfo>() };

        // The PIC agent is always listed first, ahead of the printers.
        listDevice.AllDevices.Add(DeviceInfo.Create(PIC));
        foreach (var printer in _devices)
        {
            listDevice.AllDevices.Add(DeviceInfo.Create(printer.Value));
        }

        return JsonSerializer.SerializeToNode(listDevice)!;
    }

    public JsonNode GetDevice(string id)
    {
        if (_devices.TryGetValue(id, out var state))
        {
            return JsonSerializer.SerializeToNode(state)!;
        }

        // An unknown serial number yields null rather than an error, so callers must check the
        // result.
        return null!;
    }

    public JsonNode GetPic(string id)
    {
        // Matches only after InitPic has set the agent ID.
        if (id == PIC.PICAgentID)
        {
            return JsonSerializer.SerializeToNode(new { PICAgent = PIC })!;
        }

        return null!;
    }

    public async Task StartRegistrationTaskAsync(string url, string tenantId)
    {
        if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(tenantId))
        {
            Logger.Error("Cannot start registration task, either tenant id or registration url is empty");
            return;
        }

        if (!Uri.TryCreate(url, UriKind.Absolute, out var uriResult))
        {
            Logger.Error("Cannot start registration task, url is invalid");
            return;
        }

        // The agent URL sent for registration is the local host name with a fixed port appended.
        var picAgentUrl = Dns.GetHostEntry("LocalHost").HostName + ":5682";
        var payload = new RegisterRequest
        {
            AgentRegistration = new AgentRegistration
            {
                SerialNumber = PIC.PICAgentID,
                PICAgentID = PIC.PICAgentID,
                Login = "user",
                Password = "pass",
                PICAgentURL = picAgentUrl,
                DeviceModel = EpsonStringConstants.PicModel,
                ExtendedModelID = EpsonStringConstants.PicDeviceType,
                FriendlyName = "DRATAVO PIC Agent Simulator"
            }
        };

        var retryCount = 0;
        // Caps the wait between attempts at one hour.
        var maxBackoffSeconds = 3600;

        // Keeps retrying until registration succeeds or an unauthorized error ends it; a false
        // result and other exceptions both fall through to the backoff delay.
        while (true)
        {
            try
            {
                if (await channelService.TryRegisterAsync(uriResult, tenantId, payload))
                {
                    Logger.Information("Successfully registered to {UriResult}", uriResult);
                    break;
                }
            }
            catch (UnauthorizedAccessException)
            {
                Logger.Error("Got unauthorized exception, giving up retry");
                break;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to register but retrying");
            }
            // The delay doubles per attempt: 1, 2, 4 … seconds, and from retryCount 12 (2^12 =
            // 4096) it is held at 3600.
            var backoffSeconds = Math.Min((int)Math.Pow(2, retryCount), maxBackoffSeconds);
            await Task.Delay(TimeSpan.FromSeconds(backoffSeconds));
            retryCount++;
        }
    }

    /// <summary>
    /// Returns true as soon as the background update is started, before the settings are applied;
    /// the token, taken from the payload's OperationID, matches the result reported later. An
    /// unknown device or an undeserializable payload returns false.
    /// </summary>
    public bool SetDeviceStateAsync(string id, JsonNode payload, out string operationToken)
    {
        operationToken = "";
        if (!_devices.TryGetValue(id, out var device))
        {
            Logger.Error("Failed to find device with id: {Id}", id);
            return false;
        }

        PutPayload? settings;
        try
        {
            settings = JsonSerializer.Deserialize<PutPayload>(payload);
            operationToken = settings!.OperationID;
            // Runs without awaiting, so the caller's response does not wait for the update or its
            // report.
            _ = Task.Run(() => SetDeviceStateAsync(device, settings));
        }
        catch (Exception e)
        {
            Logger.Error(e, "Failed to start operation to change settings");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Builds the result event, copies only print speed and density into the stored device state,
    /// then sends the updated settings through the channel service.
    /// </summary>
    private async Task SetDeviceStateAsync(EpsonDeviceState device, PutPayload payload)
    {
        var operation = new EpsonOperation
        {
            OperationToken = payload.OperationID,
            EventType = "Info",
            EventId = "PUTValuesResult",
            DeviceId = device.General.SerialNumber,
            DeviceType = EpsonStringConstants.PrinterModel,
            Timestamp = DateTime.Now,
            EventUuid = Guid.NewGuid().ToString(),
            EventDescription = "result of change settings"
        };

        // Update the settings.
        device.PrinterSettings.PrintSpeed = payload.PrinterSettings.PrintSpeed;
        device.PrinterSettings.PrintDensity = payload.PrinterSettings.PrintDensity;

        operation.OperationResult = "Success";
        operation.Resource = JsonSerializer.SerializeToNode(device.PrinterSettings);
        await channelService.SendEpsonOperationResult(operation);
    }
}
