/*
 * Simulates an Epson-style thermal printer gateway. It keeps one PIC agent record and an in-memory
 * table of generated printer devices keyed by serial number, and answers discovery, lookup and
 * settings-change requests as JSON nodes. Subscription, registration and operation results go
 * through the channel service. GetPic and registration use the agent ID that InitPic stores. A
 * settings change returns its operation token at once, while a background task applies the
 * settings and reports the result.
 */
using Serilog;
using Dratavo.IoT.Simulators.GenericThermal.Helpers;
using Dratavo.IoT.Simulators.GenericThermal.Models;
using Dratavo.IoT.Simulators.GenericThermal.Models.Bodies;
using Dratavo.IoT.Simulators.GenericThermal.Models.Epson;
using Dratavo.IoT.Simulators.GenericThermal.Models.Responses;
using System.Net;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Dratavo.IoT.Simulators.GenericThermal.Services
{
    public class EpsonService : IEpsonService
    {
        private static readonly ILogger Logger = Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

        private readonly IChannelService channelService;
        /// <summary>
        /// Keyed by each device's serial number. The initial capacity of 255 matches the most that
        /// DiscoverDevices can add: it grows the table while the count is at most 250, and it adds
        /// 5 each time.
        /// </summary>
        private readonly Dictionary<string, EpsonDeviceState> _devices;
        private readonly EpsonPicState PIC;

        public EpsonService(IChannelService channelService)
        {
            PIC = new EpsonPicState();
            _devices = new Dictionary<string, EpsonDeviceState>(255);
            this.channelService = channelService;
        }

        public void InitPic(string PicSerialNumber)
        {
            PIC.PICAgentID = PicSerialNumber;
        }

        public async Task<JsonNode> SubscribeAsync(EpsonSubscribeBody body, CancellationToken cancellationToken)
        {
            var responseBody = await channelService.SubscribeAsync(new SubscribeBody()
            {
                accessToken = body.accessToken,
                callbackUrl = body.callbackUrl,
                protocol = Protocol.epson
            }, 1d, cancellationToken);

            // Wraps the subscriber UUID returned by the channel service in the Epson-shaped
            // success response.
            return JsonSerializer.SerializeToNode(new EpsonSubscribeResponse(new EpsonSubscribeSuccess(true, responseBody.subscriberUuid)))!;
        }

        public JsonNode DiscoverDevices(string id)
        {
            // Each discovery call adds five new devices while the table holds 250 or fewer. The
            // count therefore goes 0, 5, …, 250, 255 and then stops growing. Dictionary.Add throws
            // if the factory repeats a serial number.
            if (_devices.Count <= 250)
            {
                var epsonDeviceFactory = new EpsonDeviceFactory();
                for (int i = 0; i < 5; ++i)
                {
                    EpsonDeviceState device = epsonDeviceFactory.CreateDevice();
                    _devices.Add(device.General.SerialNumber, device);
                }
            }

            var discoverResponse = new EpsonDiscoveryResponse(new List<DeviceInfo>());
            // The PIC agent is always listed first, followed by every stored printer in dictionary
            // enumeration order.
            discoverResponse.AllDevices.Add(DeviceInfo.Create(PIC));

            foreach (var device in _devices)
            {
                discoverResponse.AllDevices.Add(DeviceInfo.Create(device.Value));
            }

            return JsonSerializer.SerializeToNode(discoverResponse)!;
        }

        public JsonNode? GetDevice(string id)
        {
            // An unknown serial number yields null rather than an exception.
            if (_devices.TryGetValue(id, out var device))
            {
                return JsonSerializer.SerializeToNode(device);
            }
            return null;
        }

        public JsonNode? GetPic(string id)
        {
            // Only the exact agent ID stored by InitPic matches, and the comparison is ordinal and
            // case-sensitive.
            if (id == PIC.PICAgentID)
            {
                return JsonSerializer.SerializeToNode(new EpsonPicResponse(PIC));
            }
            return null;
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

            // The agent URL is this machine's DNS host name plus the fixed port 5682.
            string PICAgentURL = Dns.GetHostEntry("LocalHost").HostName + ":5682";

            var payload = new RegisterRequest()
            {
                AgentRegistration = new AgentRegistration()
                {
                    SerialNumber = PIC.PICAgentID!,
                    PICAgentID = PIC.PICAgentID!,
                    Login = "user",
                    Password = "pass",
                    PICAgentURL = PICAgentURL,
                    DeviceModel = EpsonStringConstants.PicModel,
                    ExtendedModelID = EpsonStringConstants.PicDeviceType,
                    FriendlyName = "DRATAVO PIC Agent Simulator"
                }
            };

            // The delay is 2^retryCount seconds, capped at 3600. The waits run 1, 2, 4, …, 2048
            // seconds, and from the thirteenth wait on, 2^12 = 4096 is capped to 3600.
            int retryCount = 0;
            int maxBackoffSeconds = 3600; // 1 hour

            // The loop ends only on a true result or an UnauthorizedAccessException. A false
            // result and any other exception both fall through to the delay and retry.
            while (true)
            {
                try
                {
                    bool success = await channelService.TryRegisterAsync(uriResult, tenantId, payload);
                    if (success)
                    {
                        Logger.Information("Successfully registered to {UriResult}", uriResult);
                        break;
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // Unauthorized stops retrying without registering.
                    Logger.Error("Got unauthorized exception, giving up retry");
                    break;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Failed to register but retrying");
                }

                await Task.Delay(TimeSpan.FromSeconds(Math.Min(Math.Pow(2, retryCount), maxBackoffSeconds)));
                retryCount++;
            }
        }

        /// <summary>
        /// Runs synchronously despite its name. It returns false with an empty token if the device
        /// is missing or the payload cannot be read. A null deserialization result throws at
        /// OperationID and is caught here.
        /// </summary>
        public bool SetDeviceStateAsync(string id, JsonNode payload, out string operationToken)
        {            
            operationToken = "";
            if (!_devices.TryGetValue(id, out EpsonDeviceState? device))
            {
                Logger.Error("Failed to find device with id: {Id}", id);
                return false;
            }

            try
            {
                var settings = JsonSerializer.Deserialize<PutPayload>(payload)!;
                operationToken = settings.OperationID!;
                // Argument types select the private overload, which runs in the background, so the
                // caller gets the token before the settings change. Exceptions from that task are
                // not observed here.
                _ = Task.Run(() => SetDeviceStateAsync(device, settings));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to start operation to change settings");
                return false;
            }

            return true;
        }

        private async Task SetDeviceStateAsync(EpsonDeviceState device, PutPayload payload)
        {
            // The event carries the caller's operation token, so the result can be matched to the
            // earlier request.
            var operation = new EpsonOperation()
            {
                OperationToken = payload.OperationID!,
                EventType = "Info",
                EventId = "PUTValuesResult",
                DeviceId = device.General.SerialNumber,
                DeviceType = EpsonStringConstants.PrinterModel,
                Timestamp = DateTime.Now,
                EventUuid = Guid.NewGuid().ToString(),
                EventDescription = "result of change settings"
            };

            // Only print speed and print density are copied, and any other settings in the payload
            // are ignored.
            device.PrinterSettings.PrintSpeed = payload.PrinterSettings.PrintSpeed;
            device.PrinterSettings.PrintDensity = payload.PrinterSettings.PrintDensity;

            operation.OperationResult = "Success";
            // The resource sent back is the device's full printer settings after the update, not
            // just the changed fields.
            operation.Resource = JsonSerializer.SerializeToNode(device.PrinterSettings);

            await channelService.SendEpsonOperationResult(operation);
        }
    }
}
