/*
 * Serves HTTP endpoints that list, create, update and delete notes attached to devices and device
 * groups. Each action passes its route, query and body values to the injected INotesService, along
 * with the DatabaseContext inherited from BaseApiController. The three list actions return a page
 * of items in the body and the service's total count in a "total-count" response header, so
 * clients page with skip and take. The create, update and delete actions are marked with
 * DbContextTransactionFilter. Create and update also pass the caller's user id, read from
 * TokenUser. Each action declares its own required permissions through ConnectAuthorize.
 */
using System.Collections.Generic;
using System.Net;
using Microsoft.AspNetCore.Mvc;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.Filters;
using Dratavo.IoT.ManagementServer.Services;
using Dratavo.IoT.ManagementServer.WebEntities;
using NSwag.Annotations;

namespace Dratavo.IoT.ManagementServer.Controllers
{
    /// <summary>
    /// Keeps no per-request state of its own beyond the service reference, so every action depends
    /// only on its arguments, the inherited context and the token user.
    /// </summary>
    public class NotesController : BaseApiController
    {
        /// <summary>
        /// ASP.NET Core supplies the service through constructor injection when it creates the
        /// controller for a request.
        /// </summary>
        public NotesController(INotesService notesService)
        {
            NotesService = notesService;
        }

        /// <summary>
        /// Read-only and assigned only in the constructor, so all actions use the same service
        /// instance for the life of the controller.
        /// </summary>
        private INotesService NotesService { get; }

        /// <summary>
        /// It is used to get the list of device notes.
        /// </summary>
        /// <remarks>
        /// Retrieves the list of notes linked to device.
        /// </remarks>
        [Route("api/notes/device/{deviceId:int}")]
        [HttpGet]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<DeviceNoteView>), Description = "On success, return list of devices notes")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        public IActionResult GetDeviceNotes(
            [FromRoute(Name = "deviceId")] int deviceId, 
            [FromQuery]string query = null, 
            [FromQuery]string sortProperty = null, 
            [FromQuery] bool sortAsc = true, 
            [FromQuery] int skip = 0, 
            [FromQuery] int take = 100)
        {
            // Paging and sorting values reach the service unchanged. With no query string, query
            // and sortProperty arrive as null and the request asks for the first 100 notes of the
            // device, in ascending order.
            var paginatedDeviceNotes = NotesService.GetDeviceNotes(DatabaseContext, deviceId, query, sortProperty, sortAsc, skip, take);
            // Only Items goes into the body. For example, if the service returns 50 items and a
            // TotalCount of 250, the body holds 50 notes while the header below reads 250.
            var response = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, paginatedDeviceNotes.Items);

            // The count is written as plain decimal text. With a total of 250 and take 100, a
            // client needs requests at skip 0, 100 and 200 to read every note.
            Response.Headers.Add("total-count", paginatedDeviceNotes.TotalCount.ToString());
            return response;
        }

        /// <summary>
        /// It is used to get the list of group notes.
        /// </summary>
        /// <remarks>
        /// Retrieves the list of notes linked to device group.
        /// </remarks>
        [Route("api/notes/group/{groupId:int}")]
        [HttpGet]
        [ConnectAuthorize(PermissionTypes.Devices,
                          FunctionPermissions.Read,
                          PermissionTypes.DeviceGroups,
                          FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<GroupNoteView>), Description = "On success, return list of group notes")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        public IActionResult GetGroupNotes(
            [FromRoute(Name = "groupId")] int groupId, 
            [FromQuery]string query = null, 
            [FromQuery]string sortProperty = null, 
            [FromQuery] bool sortAsc = true, 
            [FromQuery] int skip = 0, 
            [FromQuery] int take = 100)
        {
            // Uses the same paging as the device list but is keyed by group id. Its
            // ConnectAuthorize attribute names both Devices Read and DeviceGroups Read.
            var paginatedGroupNotes = NotesService.GetGroupNotes(DatabaseContext, groupId, query, sortProperty, sortAsc, skip, take);
            // As with device notes, the body carries only the current page of group notes.
            var response = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, paginatedGroupNotes.Items);

            // Clients use this header to tell how many group notes exist beyond the returned page.
            Response.Headers.Add("total-count", paginatedGroupNotes.TotalCount.ToString());
            return response;
        }

        /// <summary>
        /// It is used to get notes of device members
        /// </summary>
        /// <remarks>
        /// It is used to get notes of device members
        /// </remarks>
        [Route("api/notes/group/{groupId:int}/member")]
        [HttpGet]
        [ConnectAuthorize(PermissionTypes.Devices,
                          FunctionPermissions.Read,
                          PermissionTypes.DeviceGroups,
                          FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<DeviceNoteView>), Description = "On success, return device notes")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        public IActionResult GetGroupMemberNotes(
            [FromRoute(Name = "groupId")] int groupId, 
            [FromQuery]string query = null, 
            [FromQuery]string sortProperty = null, 
            [FromQuery] bool sortAsc = true, 
            [FromQuery] int skip = 0, 
            [FromQuery] int take = 100)
        {
            // Shares the group route with an extra "/member" segment and calls a separate service
            // method. According to its Swagger declaration, it returns device note views rather
            // than group note views.
            var paginatedGroupMemberNotes = NotesService.GetGroupMemberNotes(DatabaseContext, groupId, query, sortProperty, sortAsc, skip, take);
            var response = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, paginatedGroupMemberNotes.Items);

            // The total count is reported in the same way as the other two list endpoints.
            Response.Headers.Add("total-count", paginatedGroupMemberNotes.TotalCount.ToString());
            return response;
        }

        /// <summary>
        /// It is used to delete a device note
        /// </summary>
        /// <remarks>
        /// It is used to delete a device note
        /// </remarks>
        [Route("api/notes/{noteId:int}/device")]
        [HttpDelete]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Delete)]
        [SwaggerResponse(HttpStatusCode.OK, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [DbContextTransactionFilter]
        public IActionResult DeleteDeviceNote([FromRoute(Name = "noteId")] int noteId)
        {
            // Returns 200 with no body once the service call returns. The controller does no
            // existence check of its own.
            NotesService.DeleteDeviceNote(DatabaseContext, noteId);
            return Ok();
        }

        /// <summary>
        /// It is used to delete a group note
        /// </summary>
        /// <remarks>
        /// It is used to delete a group note.
        /// </remarks>
        [Route("api/notes/{noteId:int}/group")]
        [HttpDelete]
        [ConnectAuthorize(PermissionTypes.DeviceGroups, FunctionPermissions.Delete)]
        [SwaggerResponse(HttpStatusCode.OK, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [DbContextTransactionFilter]
        public IActionResult DeleteGroupNote([FromRoute(Name = "noteId")] int noteId)
        {
            // The route differs from the device-note delete only by its final "/group" segment, so
            // the same note id selects a different kind of note depending on that segment.
            NotesService.DeleteGroupNote(DatabaseContext, noteId);
            return Ok();
        }

        /// <summary>
        /// It is used to create a device note.
        /// </summary>
        /// <remarks>
        /// It is used to create a device note
        /// </remarks>
        [Route("api/notes/device/{deviceId:int}")]
        [HttpPost]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Delete)]
        [SwaggerResponse(HttpStatusCode.Created, typeof(DeviceNoteView), Description = "On success, return device note")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [DbContextTransactionFilter]
        public IActionResult CreateDeviceNote([FromRoute(Name = "deviceId")] int deviceId, [FromBody] DeviceNoteView note)
        {
            // The user id comes from the request's token, not from the body, so the caller cannot
            // set it.
            var userId = TokenUser.UserId;

            // From this endpoint the third argument is always an empty string. Whatever the
            // service returns is sent back as the response body.
            var result = NotesService.AddDeviceNote(DatabaseContext, userId, string.Empty, deviceId, note);
            // Created yields status 201, a Location header set to this path and the service result
            // as the body. For example, deviceId 7 gives "/api/notes/7/device".
            return Created($"/api/notes/{deviceId}/device", result);
        }

        /// <summary>
        /// It is used to create a group note
        /// </summary>
        /// <remarks>
        /// It is used to create a group note
        /// </remarks>
        [Route("api/notes/group/{groupId:int}")]
        [HttpPost]
        [ConnectAuthorize(PermissionTypes.DeviceGroups, FunctionPermissions.Delete)]
        [SwaggerResponse(HttpStatusCode.Created, typeof(GroupNoteView), Description = "On success, return group note")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device group id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [DbContextTransactionFilter]
        public IActionResult CreateGroupNote([FromRoute(Name = "groupId")] int groupId, [FromBody] GroupNoteView groupNote)
        {
            // As with device notes, the acting user is taken from the token.
            var userId = TokenUser.UserId;

            // The group id comes from the route and the note content from the body. The third
            // argument is again an empty string.
            var result = NotesService.AddGroupNote(DatabaseContext, userId, string.Empty, groupId, groupNote);
            // For groupId 3, the response is a 201 with Location "/api/notes/3/group".
            return Created($"/api/notes/{groupId}/group", result);
        }

        /// <summary>
        /// It is used to update a device note.
        /// </summary>
        /// <remarks>
        /// It is used to update a device note
        /// </remarks>
        [Route("api/notes/{deviceNoteId:int}/device")]
        [HttpPut]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Delete)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(DeviceNoteView), Description = "On success, return updated device note")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device note id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [DbContextTransactionFilter]
        public IActionResult UpdateDeviceNote([FromRoute(Name = "deviceNoteId")] int deviceNoteId, [FromBody] DeviceNoteView noteView)
        {
            // The acting user id for the update comes from the token.
            var userId = TokenUser.UserId;

            // The note id in the route selects the note and the body supplies the new content. The
            // service's return value becomes the response.
            var result = NotesService.UpdateDeviceNote(DatabaseContext, userId, string.Empty, deviceNoteId, noteView);
            // An update answers 200 with the result in the body, unlike create, which answers 201.
            return Ok(result);
        }

        /// <summary>
        /// It is used to update a group note
        /// </summary>
        /// <remarks>
        /// It is used to update a group note
        /// </remarks>
        [Route("api/notes/{groupNoteId:int}/group")]
        [HttpPut]
        [ConnectAuthorize(PermissionTypes.DeviceGroups, FunctionPermissions.Delete)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(GroupNoteView), Description = "On success, return updated device group note")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device group note id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [DbContextTransactionFilter]
        public IActionResult UpdateGroupNote([FromRoute(Name = "groupNoteId")] int groupNoteId, [FromBody] GroupNoteView noteView)
        {
            // The acting user id for the group-note update comes from the token.
            var userId = TokenUser.UserId;

            // Mirrors the device-note update, keyed by the group note id from the route.
            var result = NotesService.UpdateGroupNote(DatabaseContext, userId, string.Empty, groupNoteId, noteView);
            // Returns 200 with whatever the service produced for the updated group note.
            return Ok(result);
        }
    }
}
