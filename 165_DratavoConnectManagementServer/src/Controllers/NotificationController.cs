/*
 * Exposes two endpoints for the authenticated caller: one marks a public announcement as dismissed
 * by its id, and the other lists notifications for the calling user. Both delegate to the injected
 * INotificationService with the controller's DatabaseContext.
 */
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;

using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.NotificationServiceViews;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    /// <summary>
    /// Provides an API for Dismiss the Public Announcement
    /// </summary>
    public class NotificationController : BaseApiController
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationController"/> class.
        /// </summary>
        /// <param name="notificationService">The notificationService instance.</param>
        public NotificationController(INotificationService notificationService)
        {
            NotificationService = notificationService;
        }

        /// <summary>
        /// Assigned once in the constructor and read by both actions.
        /// </summary>
        private INotificationService NotificationService { get; }

        /// <summary>
        /// Dismisses the public announcement.
        /// </summary>
        /// <param name="notificationId">The notification id.</param>
        /// <returns>
        ///   <see cref="IActionResult"/>
        /// </returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, typeof(ErrorView), Description = "Unauthorized error.")]
        [Route("api/notification/{notificationId}")]
        [HttpPut]
        [ConnectAuthorize]
        public IActionResult DismissPublicAnnouncement([FromRoute(Name = "notificationId")] string notificationId)
        {
            // The id is bound as a raw string from the route with no type constraint, so any
            // segment reaches the service unchanged; the service receives only the context and the
            // notification id, not the caller's user id.
            NotificationService.DismissPublicAnnouncement(DatabaseContext, notificationId);
            return Ok();
        }

        /// <summary>
        /// Gets the notifications.
        /// </summary>
        /// <returns>
        ///   <see cref="IActionResult"/>
        /// </returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<NotificationView>), Description = "On success, return list of notifications")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Information necessary for API is missing or invalid")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, typeof(ErrorView), Description = "Unauthorized error.")]
        [Route("api/notifications")]
        [HttpGet]
        [ConnectAuthorize]
        public async Task<IActionResult> GetNotifications()
        {
            // The caller's user id from the token selects whose notifications are returned; the
            // service call is awaited and its result is returned as the 200 body.
            var adminId = TokenUser.UserId;
            var result = await NotificationService.GetNotifications(DatabaseContext, adminId);
            return Ok(result);
        }
    }
}
