/*
 * Handles presence registration posts at api/v1/Presence/Registration, throttled by the Common
 * rate limit policy. Before touching the body it looks up one fixed API definition set and answers
 * 503 if it is not loaded. Otherwise it reads the body as text and hands it, with those
 * definitions, the display URL and the headers, to
 * WhrControllerService.HandlePresenceMessageAsync. The status code that call returns becomes the
 * response.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Rest.Webhook.ApiRateLimit;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Webhook.Controllers
{
    [ApiController]
    [Route("api/v1/[controller]")]
    [EnableRateLimiting(ApiRateLimitHelper.Common)]
    public class PresenceController : ControllerBase
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()?.DeclaringType);

        public PresenceController(WhrControllerService whrControllerService)
        {
            WhrControllerService = whrControllerService;
        }

        private WhrControllerService WhrControllerService { get; }

        [HttpPost("Registration")]
        public async Task<IActionResult> Register()
        {
            
            var apiDefs = RestStateObject.Instance.GetApiDefinitions("5FB6B63F-5B77-4027-A09D-632ED4215145");

            if (apiDefs is null)
            {
                Log.Warn("Received presence registration msg but API definition 5FB6B63F-5B77-4027-A09D-632ED4215145 is not initialized");
                // 503 tells the sender the receiver is not ready yet, as opposed to the 400 or 401
                // the service returns for a bad message.
                return StatusCode(503);
            }
            try
            {
                // Buffering and rewinding to position 0 let the body be read from its start even
                // if something earlier in the pipeline already read it.
                Request.EnableBuffering();
                Request.Body.Position = 0;
                using (var sr = new StreamReader(Request.Body))
                {
                    var jmsg = await sr.ReadToEndAsync().ConfigureAwait(false);
                    var result = await WhrControllerService.HandlePresenceMessageAsync(apiDefs, jmsg, Request.GetDisplayUrl(), Request.Headers);
                    return StatusCode((int)result);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and rethrown so the framework produces the error response.
                Log.Error("Exception when processing push notification", e);
                throw;
            }
        }
    }
}
