/*
 * Serves the signed-in user's notifications through two endpoints backed by INotificationService.
 * One dismisses an announcement by its string id, and the other lists the caller's notifications,
 * asynchronously, using the user id from TokenUser. Both pass the inherited DatabaseContext to the
 * service and use ConnectAuthorize with no permission arguments.
 */
using Microsoft.AspNetCore.Mvc;
using Dratavo.IoT.ManagementServer.Filters;
using Dratavo.IoT.ManagementServer.Services;
using System.Net;
using System.Threading.Tasks;
using NSwag.Annotations;
using Dratavo.IoT.ManagementServer.WebEntities;
using System.Collections.Generic;
using Dratavo.IoT.ManagementServer.WebEntities.NotificationServiceViews;

namespace Dratavo.IoT.ManagementServer.Controllers
{
    /// <summary>
    /// Holds only the injected service, so every action works from its arguments, the context and
    /// the token user.
    /// </summary>
    public class NotificationController : BaseApiController
    {
        /// <summary>
        /// ASP.NET Core supplies the service through constructor injection.
        /// </summary>
        public NotificationController(INotificationService notificationService)
        {
            NotificationService = notificationService;
        }

        private INotificationService NotificationService { get; }

        /// <summary>
        /// It is used to dismiss a notification.
        /// </summary>
        /// <remarks>
        /// This API updates the status of the specified public announcement in the database, marking it as dismissed by the
        /// user.
        /// </remarks>
        [Route("api/notification/{notificationId}")]
        [HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, typeof(ErrorView), Description = "Unauthorized error.")]
        [ConnectAuthorize]
        public IActionResult DismissPublicAnnouncement([FromRoute(Name = "notificationId")] string notificationId)
        {
            // Only the context and the route id are passed. The controller adds no user id to this
            // call, and the id is taken as a string with no route type constraint.
            NotificationService.DismissPublicAnnouncement(DatabaseContext, notificationId);

            // Returns 200 with no body after the service call completes.
            return Ok();
        }

        /// <summary>
        /// It is used to get all notifications based on the user id.
        /// </summary>
        [Route("api/notifications")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<NotificationView>), Description = "On success, return list of notifications")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Information necessary for API is missing or invalid")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, typeof(ErrorView), Description = "Unauthorized error.")]
        [ConnectAuthorize]
        public async Task<IActionResult> GetNotifications()
        {
            // The list is always scoped to the token's user. The request has no parameters that
            // could select another user.
            var userId = TokenUser.UserId;

            // The service call is awaited, so the request thread is released while the lookup
            // runs.
            var notifications = await NotificationService.GetNotifications(DatabaseContext, userId);

            // The collection the service returns is serialised as the response body.
            return Ok(notifications);
        }
    }
}
