/*
 * Registers and removes channel subscribers over HTTP, and every operation goes through the
 * injected IChannelService. Three POST routes accept different request shapes: the generic one,
 * the Sato v1 one and the Bluetooth event-registration one. Each maps its shape onto a common
 * SubscribeBody, stamps it with its own Protocol value, calls SubscribeAsync, and then wraps the
 * returned subscriberUuid in the response format that route declares. The unsubscribe route passes
 * the channel and subscriber straight to the service. Basic authentication is declared on the
 * class, and the Bluetooth route adds a Bearer scheme attribute of its own.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using NSwag.Annotations;
using Dratavo.Connect.Simulators.Common.BluetoothDevice.Requests;
using Dratavo.Connect.Simulators.Common.BluetoothDevice.Responses;
using Dratavo.Connect.Simulators.Common.Sato;
using Dratavo.Connect.Simulators.GenericThermal.Helpers;
using Dratavo.Connect.Simulators.GenericThermal.Models.Bodies;
using Dratavo.Connect.Simulators.GenericThermal.Models.Responses;
using Dratavo.Connect.Simulators.GenericThermal.Services;
using System.ComponentModel;
using System.Net;

namespace Dratavo.Connect.Simulators.GenericThermal.Controllers
{
    [ApiController]
    [Authorize(AuthenticationSchemes = "BasicAuthentication")]
    [Produces("application/json")]
    [OpenApiTag("Devices")]
    public class ChannelController : ControllerBase
    {
        private readonly IChannelService ChannelServiceImpl;
        /// <summary>
        /// The service comes from dependency injection, and it is the controller's only state, so
        /// each endpoint's result depends entirely on what that service does.
        /// </summary>
        public ChannelController(IChannelService implementation)
        {
            ChannelServiceImpl = implementation;
        }


        /// <summary>
        /// Subscribe to new channel or replace old subscription.
        /// </summary>
        /// <returns> On success, return subscriberId</returns>
        [OpenApiOperation("Subscribe to new channel or replace old subscription.", "On success, return subscriberId")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ChannelResponse), Description = "On success, return subscriberId")]
        [HttpPost]
        [Route("channels/{channelId}/subscribers", Name = "Channel_Subscribe")]
        public async Task<IActionResult> Subscribe([FromBody] SubscribeBody body,
                                                   [BindRequired][Description("channelId required to identify the channel. 0 for alerts. 1 for notifications")] double channelId, 
                                                   CancellationToken cancellationToken)
        {
            // The protocol is overwritten whatever the client sent, so subscriptions made through
            // this route are always marked generic; the other two subscribe routes set their own
            // values.
            body.protocol = Protocol.generic;
            // The service result is returned unchanged, so the response shape is whatever
            // SubscribeAsync yields, which the attribute documents as ChannelResponse.
            var result = await ChannelServiceImpl.SubscribeAsync(body, channelId, cancellationToken).ConfigureAwait(false);
            return Ok(result);
        }

        [OpenApiOperation("UnSubscribe from channel", "On success, return subscriberId")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ChannelResponse), Description = "On success, return subscriberId")]
        [HttpDelete]
        [Route("channels/{channelId}/subscribers/{subscriberUuid}", Name = "Channel_UnSubscribe")]
        public async Task<IActionResult> UnSubscribe([BindRequired][Description("channelId required to identify the channel. 0 for alerts. 1 for notifications")] double channelId,
                                                     [BindRequired][Description("subscriber uuid")] string subscriberUuid, CancellationToken cancellationToken)
        {
            // No local validation is done; the channel and subscriber id go to the service as
            // bound from the route.
            var result = await ChannelServiceImpl.UnSubscribeAsync(channelId, subscriberUuid, cancellationToken).ConfigureAwait(false);
            return Ok(result);
        }

        [OpenApiOperation("Subscribe to new channel or replace old subscription.", "On success, return subscriberId")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ChannelSubscriberResponseRoot), Description = "On success, return subscriberId")]
        [HttpPost("v1/channels/{channelId}/subscribers")]
        [Produces("application/json")]
        public async Task<IActionResult> GetSatoSubscribers(
            [FromBody] Subscriber subscriber,
            double channelId,
            CancellationToken cancellationToken)
        {
            // The Sato request is mapped onto the common SubscribeBody; new Uri throws if
            // CallbackUrl is null or not a valid absolute URI, so a malformed URL fails the
            // request before the service is called.
            SubscribeBody body = new ()
            {
                accessToken = subscriber.AccessToken,
                callbackUrl = new Uri(subscriber.CallbackUrl),
                protocol = Protocol.sato,
            };

            // The subscription is always made on channel 1, described on the routes as the
            // notifications channel, and it is tagged with the sato protocol.
            var result = await ChannelServiceImpl.SubscribeAsync(body, 1, cancellationToken).ConfigureAwait(false);

            // Only subscriberUuid is taken from the service result; the message is fixed text.
            ChannelSubscriberResponseBody resp = new ()
            {
                SubscriberId = result.subscriberUuid,
                Message = "Channel successfully subscribed",
            };

            // The body is nested inside a root object so the JSON has the outer wrapper declared
            // by ChannelSubscriberResponseRoot.
            ChannelSubscriberResponseRoot channelSubscriberResponseRoot = new ()
            {
                ChannelSubscriberResponseBody = resp,
            };
            return Ok(channelSubscriberResponseRoot);
        }

        [OpenApiOperation("Returns the list of the currently available devices.", "On success, Returns the list of the currently available devices")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(DiscoverDevicesResponse), Description = "On success, Returns the list of the currently available devices")]
        [HttpPost]
        [Route("v3/aepdm/events/register", Name = "GetRefreshToken")]
        [Authorize(AuthenticationSchemes = "Bearer")]
        public async Task<IActionResult> RegisterEvents([FromBody] WebhookRegisterMessage body, CancellationToken cancellationToken)
        {
            // The webhook access code becomes the access token and the webhook URL becomes the
            // callback; as above, an invalid URL makes new Uri throw before subscribing.
            var subscribeBody = new SubscribeBody()
            {
                accessToken = body.WebhookAccessCode,
                callbackUrl = new Uri(body.WebhookUrl),
                protocol = Protocol.bt
            };

            // Bluetooth webhooks are likewise subscribed on channel 1.
            var result = await ChannelServiceImpl.SubscribeAsync(subscribeBody, 1, cancellationToken).ConfigureAwait(false);
            // Success is always set to true once SubscribeAsync returns; the response carries
            // nothing else from the result but its uuid.
            var response = new BluetoothWebhookResponse()
            {
                AepDmWebhookSubscriberId = result.subscriberUuid,
                Success = true
            };
            return Ok(response);
        }
    }
}
