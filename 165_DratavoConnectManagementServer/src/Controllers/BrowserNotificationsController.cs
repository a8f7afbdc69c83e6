/*
 * Its single GET endpoint always returns 426 Upgrade Required with no body.
 * BrowserNotificationMessage appears only in the Swagger attribute that documents the response.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    public class BrowserNotificationsController : BaseApiController
    {
        [SwaggerResponse(HttpStatusCode.UpgradeRequired, typeof(BrowserNotificationMessage))]
        [Route("api/browser-notifications")]
        [HttpGet]
        public IActionResult Get()
        {
            return StatusCode((int)HttpStatusCode.UpgradeRequired);
        }
    }
}
