/*
 * Exposes three HTTP endpoints under api/v1/Notifications, all throttled by the Common rate limit
 * policy. Two POST routes read the raw body as text and pass it to WhrControllerService. The
 * untracked route takes size-capped alerts and passes the caller's IP address with them. On the
 * main route, the status code the service returns becomes the response. The GET route reports the
 * webhook receiver's health state as JSON, and both collaborators come from constructor injection
 * and are only read afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Rest.Webhook.ApiRateLimit;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Webhook.Controllers
{
    [ApiController]
    [Route("api/v1/[controller]")]
    [EnableRateLimiting(ApiRateLimitHelper.Common)]
    public class NotificationsController : ControllerBase
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()?.DeclaringType);

        // It is expected to be alert message about jitter offset and it should be less than 12 Kb
        private const int MaxUnsecureAlertSizeBytes = 12 * 1024;

        public NotificationsController(WebhookReceiverHandler whrHandler, WhrControllerService whrControllerService)
        {
            WhrHandler = whrHandler;
            WhrControllerService = whrControllerService;
        }

        private WebhookReceiverHandler WhrHandler { get; }
        
        private WhrControllerService WhrControllerService { get; }

        /// <summary>
        /// Bodies larger than 12 * 1024 = 12288 bytes are refused by the size limit before this
        /// action reads anything; otherwise the route answers 200 once the service call completes,
        /// whatever the service decided about the message.
        /// </summary>
        [HttpPost]
        [RequestSizeLimit(MaxUnsecureAlertSizeBytes)]
        [Route("untracked")]
        public async Task<IActionResult> HandleUntrackedSubscriberAlerts()
        {
            using var sr = new StreamReader(Request.Body);
            var msg = await sr.ReadToEndAsync().ConfigureAwait(false);
            // The remote address comes from the connection itself, not from any header, and
            // travels with the text so the service can tag the alert with its source.
            await WhrControllerService.HandleUntrackedSubscriberMessageAsync(msg, HttpContext.Connection.RemoteIpAddress)
                .ConfigureAwait(false);

            return Ok();
        }
        
        [HttpPost]
        public async Task<IActionResult> Post()
        {
            try
            {
                var sw = Stopwatch.StartNew();
                using (var sr = new StreamReader(Request.Body))
                {
                    var jmsg = await sr.ReadToEndAsync().ConfigureAwait(false);
                    // The display URL and headers are passed because the service reads the
                    // signature and asynchronous response headers from them; its HttpStatusCode is
                    // cast to int and becomes the response status, for example 401 when the
                    // signature does not match.
                    var result = await WhrControllerService.HandleMessageAsync(jmsg, Request.GetDisplayUrl(), Request.Headers).ConfigureAwait(false);

                    var statusCodeResult = StatusCode((int)result);
                    sw.Stop();
                    // The elapsed time covers reading the body and the service call, and is logged
                    // only when no exception was thrown.
                    Log.Debug($"WHR processing took {sw.ElapsedMilliseconds}ms");
                    return statusCodeResult;
                }
            }
            catch (Exception e)
            {
                Log.Error("Exception when processing push notification", e);
                // Rethrowing after logging leaves the error response to the ASP.NET Core pipeline
                // instead of mapping the failure to a status here.
                throw;
            }
        }

        [HttpGet]
        [Produces("application/json")]
        public IActionResult Get()
        {
            try
            {
                // The state comes from WebhookReceiverHandler and Ok serializes it as JSON,
                // matching the Produces attribute.
                HealthCheckState state = WhrHandler.GetHealthState();
                return Ok(state);
            }
            catch (Exception e)
            {
                Log.Error("Exception when getting health state", e);
                throw;
            }
        }
    }
}
