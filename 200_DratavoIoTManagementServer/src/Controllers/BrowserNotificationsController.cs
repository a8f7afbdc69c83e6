/*
 * Answers GET api/browser-notifications with 426 Upgrade Required every time, while the Swagger
 * attribute lists BrowserNotificationMessage as that response's type.
 */
using Serilog;
using Dratavo.IoT.ManagementServer.Services;
using Dratavo.IoT.ManagementServer.WebEntities;
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;

namespace Dratavo.IoT.ManagementServer.Controllers
{
    public class BrowserNotificationsController : BaseApiController
    {
        /// <summary>
        /// This is for Swagger documentation only
        /// </summary>
        [SwaggerResponse(HttpStatusCode.UpgradeRequired, typeof(BrowserNotificationMessage))]
        [Route("api/browser-notifications")]
        [HttpGet]
        public IActionResult Get()
        {
            // Returns only the status code and no body, so a plain HTTP request gets no
            // notification data.
            return StatusCode(StatusCodes.Status426UpgradeRequired);
        }
     }
}
