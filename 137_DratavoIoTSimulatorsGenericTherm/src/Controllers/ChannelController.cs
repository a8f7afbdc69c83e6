/*
 * Exposes HTTP endpoints that register callback subscribers, plus one endpoint that removes them.
 * Three request formats all end in the same IChannelService.SubscribeAsync call. Each subscribe
 * action builds or adjusts a SubscribeBody and stamps it with the Protocol value tied to its
 * route. It then reshapes the service's ChannelResponse into the response type that route's
 * callers expect. The controller keeps no state beyond the injected service, so any required order
 * between calls is up to that service.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Dratavo.IoT.Simulators.Common.BluetoothDevice.Requests;
using Dratavo.IoT.Simulators.Common.BluetoothDevice.Responses;
using Dratavo.IoT.Simulators.Common.Telrivia;
using Dratavo.IoT.Simulators.GenericThermal.Helpers;
using Dratavo.IoT.Simulators.GenericThermal.Models.Bodies;
using Dratavo.IoT.Simulators.GenericThermal.Models.Responses;
using Dratavo.IoT.Simulators.GenericThermal.Services;
using NSwag.Annotations;
using System.Net;
using System.ComponentModel;

namespace Dratavo.IoT.Simulators.GenericThermal.Controllers
{
    [ApiController]
    [Produces("application/json")]
    [Authorize(AuthenticationSchemes = "BasicAuthentication")]
    [OpenApiTag("Devices")]
    public class ChannelController : ControllerBase
    {
        /// <summary>
        /// The controller's only dependency, and every action delegates to it.
        /// </summary>
        private readonly IChannelService ChannelServiceImpl;

        public ChannelController(IChannelService implementation)
        {
            ChannelServiceImpl = implementation;
        }

        [HttpPost]
        [OpenApiOperation("Subscribe to new channel or replace old subscription.",
              "On success, return subscriberId")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ChannelResponse), Description = "On success, return subscriberId")]
        [Route("channels/{channelId}/subscribers", Name = "Channel_Subscribe")]
        public async Task<IActionResult> Subscribe([FromBody] SubscribeBody body, [BindRequired, Description("channelId required to identify the channel. 0 for alerts. 1 for notifications")] double channelId, CancellationToken cancellationToken)
        {
            // The protocol is overwritten unconditionally, so any protocol value the client put in
            // the body is discarded and this route always registers a generic subscriber.
            body.protocol = Protocol.generic;
            // channelId is passed on as a double with no range check; the documented values are 0
            // for alerts and 1 for notifications, and any other number reaches the service
            // unchanged.
            ChannelResponse response = await ChannelServiceImpl.SubscribeAsync(body, channelId, cancellationToken).ConfigureAwait(false);
            return Ok(response);
        }

        [HttpDelete]
        [OpenApiOperation("UnSubscribe from channel",
              "On success, return subscriberId")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ChannelResponse), Description = "On success, return subscriberId")]
        [Route("channels/{channelId}/subscribers/{subscriberUuid}", Name = "Channel_UnSubscribe")]
        public async Task<IActionResult> UnSubscribe([BindRequired, Description("channelId required to identify the channel. 0 for alerts. 1 for notifications")] double channelId, [BindRequired, Description("subscriber uuid")] string subscriberUuid, CancellationToken cancellationToken)
        {
            // The controller does no lookup or validation of its own and returns 200 with whatever
            // ChannelResponse the service produces.
            ChannelResponse response = await ChannelServiceImpl.UnSubscribeAsync(channelId, subscriberUuid, cancellationToken).ConfigureAwait(false);
            return Ok(response);
        }

        [HttpPost("v1/channels/{channelId}/subscribers")]
        [OpenApiOperation("Subscribe to new channel or replace old subscription.", "On success, return subscriberId")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ChannelSubscriberResponseRoot), Description = "On success, return subscriberId")]
        [Produces("application/json")]
        public async Task<IActionResult> GetSatoSubscribers([FromBody] Subscriber subscriber, double channelId, CancellationToken cancellationToken)
        {
            // new System.Uri throws on a null, relative or malformed CallbackUrl, so bad input
            // fails here before the service is called; Protocol.sato tags the subscriber with this
            // request format.
            var body = new SubscribeBody
            {
                accessToken = subscriber.AccessToken,
                callbackUrl = new System.Uri(subscriber.CallbackUrl),
                protocol = Protocol.sato,
            };
            // The channelId route value is bound but not used: this route always subscribes to
            // channel 1, so a POST to v1/channels/0/subscribers still registers on channel 1.
            ChannelResponse response = await ChannelServiceImpl.SubscribeAsync(body, 1, cancellationToken).ConfigureAwait(false);
            // The service's subscriberUuid is rewrapped into the nested root/body shape with a
            // fixed message; nothing in the service response is inspected before it is reported as
            // success.
            var responseBody = new ChannelSubscriberResponseBody()
            {
                SubscriberId = response.subscriberUuid,
                Message = "Channel successfully subscribed"
            };
            var responseRoot = new ChannelSubscriberResponseRoot()
            {
                ChannelSubscriberResponseBody = responseBody
            };
            return Ok(responseRoot);
        }

        /// <summary>
        /// Webhook registration in the Bluetooth request format; its own Authorize attribute adds
        /// the Bearer scheme next to the class-level Basic scheme.
        /// </summary>
        [HttpPost]
        [OpenApiOperation("Returns the list of the currently available devices.",
              "On success, Returns the list of the currently available devices")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(DiscoverDevicesResponse), Description = "On success, Returns the list of the currently available devices")]
        [Authorize(AuthenticationSchemes = "Bearer")]
        [Route("v3/aepdm/events/register", Name = "GetRefreshToken")]
        public async Task<IActionResult> RegisterEvents([FromBody] WebhookRegisterMessage body, CancellationToken cancellationToken)
        {
            // WebhookAccessCode becomes the access token and WebhookUrl the callback, with the
            // same Uri parsing failure as the v1 route; Protocol.bt marks the subscriber.
            var subscribeBody = new SubscribeBody
            {
                accessToken = body.WebhookAccessCode,
                callbackUrl = new System.Uri(body.WebhookUrl),
                protocol = Protocol.bt,
            };
            // Hard-wired to channel 1, like the v1 route.
            var response = await ChannelServiceImpl.SubscribeAsync(subscribeBody, 1, cancellationToken).ConfigureAwait(false);
            // Success is set to true without any check once SubscribeAsync returns.
            var bleResponse = new BluetoothWebhookResponse()
            {
                IxdevoDmWebhookSubscriberId = response.subscriberUuid,
                Success = true,
            };
            return Ok(bleResponse);
        }
    }
}
