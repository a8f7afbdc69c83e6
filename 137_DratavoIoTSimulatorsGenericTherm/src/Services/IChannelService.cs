using Dratavo.IoT.Simulators.Common.BluetoothDevice;
using Dratavo.IoT.Simulators.Common.GenericSim;
using Dratavo.IoT.Simulators.GenericThermal.Helpers;
using Dratavo.IoT.Simulators.GenericThermal.Models.Alerts;
using Dratavo.IoT.Simulators.GenericThermal.Models.Bodies;
using Dratavo.IoT.Simulators.GenericThermal.Models.Epson;
using Dratavo.IoT.Simulators.GenericThermal.Models.Responses;
using Dratavo.IoT.Simulators.GenericThermal.Models.Webhook;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.IoT.Simulators.GenericThermal.Services;

/// <summary>
/// Defines method for a service providing communication with the MC application via multiple channels.
/// </summary>
public interface IChannelService
{
    /// <summary>
    /// Must run before any send call; strictValidation comes from StrictWebhookValidation.
    /// </summary>
    void InitHttpClient(bool strictValidation);

    /// <summary>
    /// Sends a subscribe request to the MC web-api.
    /// </summary>
    /// <param name="body">The request body.</param>
    /// <param name="channelId">The channel id.</param>
    /// <param name="cancellationToken">The token to monitor for cancellation requests (optional).</param>
    /// <returns>The subscribe response.</returns>
    Task<ChannelResponse> SubscribeAsync(SubscribeBody body, double channelId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends an unsubscribe request to the MC web-api.
    /// </summary>
    /// <param name="channelId">The channel id to unsubscribe from.</param>
    /// <param name="subscriberUuid">The subscriber uuid.</param>
    /// <param name="cancellationToken">The token to monitor for cancellation requests (optional).</param>
    /// <returns>THe unsubscribe response.</returns>
    Task<ChannelResponse> UnSubscribeAsync(double channelId, string subscriberUuid, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends a response to the MC web-api via an HTTP POST request.
    /// This response is used to deliver the device state to the MC application,
    /// however will be used as a possible way to deliver operations' results.
    /// </summary>
    /// <param name="responseStatus">The string status that will be attached to the response (either complete or halfway through operation, for instance).</param>
    /// <param name="device">The device to retrieve the state from</param>
    /// <param name="protocol">The protocol used by the sender.</param>
    /// <param name="requestId">The incoming webhook message id.</param>
    /// <param name="cancellationToken">The token to monitor for cancellation requests (optional).</param>
    Task PushDeviceStateAsync(string responseStatus, Dratavo.IoT.Simulators.Common.GenericSim.Device device, Protocol protocol, uint requestId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends a webhook message to the connect delivery service.
    /// </summary>
    /// <param name="message">Webhook message that is generated.</param>
    /// <param name="protocol">The protocol used by the sender.</param>
    /// <param name="cancellationToken">The token to monitor for cancellation requests (optional).</param>
    Task SendWebhookMessageAsync(WebhookQueuebleMessage message, Protocol protocol, CancellationToken cancellationToken = default);

    /// <summary>
    /// Synchronous version of SendAlertAsync; it cannot be awaited.
    /// </summary>
    void SendAlert(Alert alert, Protocol protocol, CancellationToken cancellationToken = default);

    Task SendAlertAsync(Alert alertToSend, Protocol protocol, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns whether the connection status update was delivered.
    /// </summary>
    Task<bool> SendConnectionStatusUpdate(BluetoothDevice device, Protocol protocol, CancellationToken cancellationToken = default);

    /// <summary>
    /// Tries to register at the given URL for the tenant; the result says whether it worked.
    /// </summary>
    Task<bool> TryRegisterAsync(Uri url, string tenantId, RegisterRequest payload);

    /// <summary>
    /// Sends the result of an Epson operation.
    /// </summary>
    Task SendEpsonOperationResult(EpsonOperation operation);
}
