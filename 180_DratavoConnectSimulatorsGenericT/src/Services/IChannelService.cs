/*
 * Declares the outbound messaging contract: channel subscribe and unsubscribe by numeric id,
 * device-state pushes, webhook messages, alerts, connection-status updates, registration and Epson
 * operation results. Most send methods take a Protocol value that goes with each message.
 * InitHttpClient takes a strictValidation flag.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Simulators.GenericThermal.Helpers;
using Dratavo.Connect.Simulators.GenericThermal.Models.Alerts;
using Dratavo.Connect.Simulators.GenericThermal.Models.Bodies;
using Dratavo.Connect.Simulators.GenericThermal.Models.Epson;
using Dratavo.Connect.Simulators.GenericThermal.Models.Responses;
using Dratavo.Connect.Simulators.GenericThermal.Models.Webhook;

namespace Dratavo.Connect.Simulators.GenericThermal.Services;

public interface IChannelService
{
    void InitHttpClient(bool strictValidation);

    /// <summary>
    /// The channel id is a double here and in UnSubscribeAsync, so callers pass non-integer-typed
    /// ids unchanged.
    /// </summary>
    Task<ChannelResponse> SubscribeAsync(SubscribeBody body, double channelId, CancellationToken cancellationToken = default);

    Task<ChannelResponse> UnSubscribeAsync(double channelId, string subscriberUuid, CancellationToken cancellationToken = default);

    /// <summary>
    /// The requestId is an unsigned int, so negative ids cannot be passed.
    /// </summary>
    Task PushDeviceStateAsync(string responseStatus, Simulators.Common.GenericSim.Device device, Protocol protocol, uint requestId, CancellationToken cancellationToken = default);

    Task SendWebhookMessageAsync(WebhookQueuebleMessage message, Protocol protocol, CancellationToken cancellationToken = default);

    /// <summary>
    /// This overload is synchronous and returns void. Callers cannot await it or observe its
    /// failures, unlike SendAlertAsync below.
    /// </summary>
    void SendAlert(Alert alert, Protocol protocol, CancellationToken cancellationToken = default);

    Task SendAlertAsync(Alert alertToSend, Protocol protocol, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns a bool, so callers can tell whether the status update went through, unlike the
    /// void-returning alert sends.
    /// </summary>
    Task<bool> SendConnectionStatusUpdate(Common.BluetoothDevice.BluetoothDevice device, Protocol protocol, CancellationToken cancellationToken = default);

    /// <summary>
    /// Implements registration to the connect global registry (Expected by Epson).
    /// </summary>
    Task<bool> TryRegisterAsync(Uri url, string tenantId, RegisterRequest payload);

    /// <summary>
    /// Takes no CancellationToken, so callers cannot cancel it.
    /// </summary>
    Task SendEpsonOperationResult(EpsonOperation operation);
}
