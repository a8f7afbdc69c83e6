namespace Dratavo.Connect.ManagementServer.Controllers
{
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Mime;
    using System.Threading.Tasks;
    using Common.Extensions;
    using DataStructures.Permissions;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.Primitives;
    using NSwag.Annotations;
    using Services;
    using Services.Actions;
    using Services.DeviceGroups;
    using Services.GroupMappings;
    using Filters;
    using WebEntities;

    /// <summary>
    /// DeviceGroup CRUD Rest Api controller
    /// </summary>
    public class DeviceGroupController : BaseApiController
    {
        /// <summary>
        /// CTor
        /// </summary>
        /// <param name="deviceGroupService">Injected IDeviceGroupService service instance</param>
        /// <param name="groupDeletionService">Injected IGroupDeletionService service instance</param>
        /// <param name="actionFiringService">Injected IActionFiringService service instance</param>
        /// <param name="groupMappingsService">Injected IGroupMappingsService service instance</param>
        /// <param name="devicesService">Injected IDevicesService service instance</param>
        public DeviceGroupController(IDeviceGroupService deviceGroupService, IGroupDeletionService groupDeletionService, IActionFiringService actionFiringService, IGroupMappingsService groupMappingsService, IDevicesService devicesService)
        {
            // All five services come from dependency injection and are assigned once here. The
            // get-only properties below keep them fixed for the controller's lifetime.
            DeviceGroupService = deviceGroupService;
            GroupDeletionService = groupDeletionService;
            ActionFiringService = actionFiringService;
            GroupMappingsService = groupMappingsService;
            DevicesService = devicesService;
        }

        private IDeviceGroupService DeviceGroupService { get; }
        private IGroupMappingsService GroupMappingsService { get; }
        private IGroupDeletionService GroupDeletionService { get; }
        private IActionFiringService ActionFiringService { get; }
        private IDevicesService DevicesService { get; }

        /// <summary>
        /// Method to return a list of DeviceGroup model objects
        /// </summary>
        /// <param name="query">The search keyword</param>
        /// <param name="sortProperty">The name of the property used for sort</param>
        /// <param name="sortAsc">Indicates if the sorting is asceding order, by default value is true.</param>
        /// <param name="skip">Index of the first item of pagination. By default it is 0.</param>
        /// <param name="take">Number of paginated item. By default it is 100.</param>
        /// <returns>List of DeviceGroup</returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<DeviceGroupView>), Description = "On success, return list of device groups")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid input parameters.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/groups"), HttpGet]
        [ConnectAuthorize]
        public IActionResult GetDeviceGroups([FromQuery] string query = null, [FromQuery] string sortProperty = null, [FromQuery] bool sortAsc = true, [FromQuery] int skip = 0, [FromQuery] int take = 100)
        {
            // The service returns one page of groups plus the total match count and a restriction
            // flag. Only the page goes into the body, so the other two travel as response headers.
            var result = DeviceGroupService.GetDeviceGroups(DatabaseContext, query, sortProperty, sortAsc, skip, take);
            // "total-count" is the count before paging. With skip 200 and take 100 over 250
            // matches, the body holds 50 items and the header says 250, which lets clients compute
            // the number of pages. Response.Headers.Add throws if the header is already present,
            // so this action must set it only once.
            Response.Headers.Add("total-count", StringValues.Concat(StringValues.Empty, result.deviceGroups.TotalCount.ToString()));
            // bool.ToString writes "True" or "False", so clients must compare without regard to
            // case. The value reports whether the listing was narrowed for the calling user.
            Response.Headers.Add("are-restricted", StringValues.Concat(StringValues.Empty, result.isRestricted.ToString()));

            // Headers are added before the result is returned because they have to be in place
            // before the body starts to be written.
            return Ok(result.deviceGroups.Items);
        }

        /// <summary>
        /// Method to return a DeviceGroup model object
        /// </summary>
        /// <param name="groupId">The ID of the DeviceGroup model object to be returned</param>
        /// <returns>The indicated device group</returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(DeviceGroupDetailedView), Description = "On success, return webEntities device group")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device group id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/groups/{groupId:int}"), HttpGet]
        [ConnectAuthorize]
        public IActionResult GetDeviceGroupById([FromRoute(Name = "groupId")] int groupId)
        {
            // An unknown id is documented as 404. That outcome comes from the service, since the
            // result is returned without a check.
            var result = DeviceGroupService.GetDetailedDeviceGroupById(DatabaseContext, groupId);
            return Ok(result);
        }

        /// <summary>
        /// Method to return DeviceGroup model objects
        /// </summary>
        /// <param name="groupIds">comma separated IDs of the DeviceGroup model objects to be returned</param>
        /// <returns>The indicated device groups</returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<DeviceGroupView>), Description = "On success, return webEntities device group")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device group id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/multiple-groups/{groupIds}"), HttpGet]
        [ConnectAuthorize]
        public IActionResult GetDeviceGroupsByIds([FromRoute(Name = "groupIds")] string groupIds)
        {
            // The ids arrive as one comma separated route segment, for example "3,7,12". The route
            // has no int constraint, so any text reaches this line, and ConvertCsvToEnumerable
            // turns it into the id sequence the service expects.
            var result = DeviceGroupService.GetGroupViewByIds(DatabaseContext, groupIds.ConvertCsvToEnumerable());
            return Ok(result);
        }

        /// <summary>
        /// Creates a new device group
        /// </summary>
        /// <param name="deviceGroup">The device group to be added</param>
        /// <returns>Thrown exception or 201 result</returns>
        [SwaggerResponse(HttpStatusCode.Created, typeof(DeviceGroupView), Description = "On success, return created group")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/groups"), HttpPost]
        [DbContextTransactionFilter]
        [ConnectAuthorize(PermissionTypes.Groups, FunctionPermissions.Create)]
        public IActionResult CreateGroup([FromBody] DeviceGroupView deviceGroup)
        {
            var userSessionId = TokenUser.UserId;
            // A missing body does not fail here. The null-conditional access passes null for both
            // name and description, and the service decides how to reject them. The group is
            // recorded against the token's user id.
            var result = DeviceGroupService.AddUserDeviceGroup(DatabaseContext, deviceGroup?.GroupName, deviceGroup?.Description, userSessionId);
            // The Location path matches the GET route api/groups/{groupId}, so clients can follow
            // it straight to the new group.
            return Created($"/api/groups/{result.Id}", result);
        }

        /// <summary>
        /// Creates a new child device group
        /// </summary>
        /// <param name="deviceGroup">The device group to be added</param>
        /// <param name="groupId">The id of the parent group</param>
        /// <returns>Thrown exception or 201 result</returns>
        [SwaggerResponse(HttpStatusCode.Created, typeof(DeviceGroupView), Description = "On success, return created group")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid group id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/groups/{groupId}"), HttpPost]
        [DbContextTransactionFilter]
        [ConnectAuthorize(PermissionTypes.Groups, FunctionPermissions.Create)]
        public IActionResult CreateChildGroup([FromRoute(Name = "groupId")] int groupId, [FromBody] DeviceGroupView deviceGroup)
        {
            var userSessionId = TokenUser.UserId;
            // The parent comes from the route and the name and description from the body. As in
            // CreateGroup, a null body yields null values, not an exception here.
            var result = DeviceGroupService.AddChildDeviceGroup(DatabaseContext, groupId, deviceGroup?.GroupName, deviceGroup?.Description, userSessionId);
            return Created($"/api/groups/{result.Id}", result);
        }

        /// <summary>
        /// Update the device group indicated by the ID
        /// </summary>
        /// <param name="groupId">The ID of the device group to be updated</param>
        /// <param name="deviceGroup">The new device group</param>
        /// <returns>Thrown exception or 200 result</returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid group id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/groups/{groupId:int}"), HttpPut]
        [DbContextTransactionFilter]
        [ConnectAuthorize]
        [ConnectAuthorize(PermissionTypes.Groups, FunctionPermissions.Update)]
        public IActionResult UpdateGroup([FromRoute(Name = "groupId")] int groupId, [FromBody] DeviceGroupView deviceGroup)
        {
            // The whole body object is handed to the service, which decides which fields are
            // applied. Access needs both the plain authorization and the Groups Update permission.
            DeviceGroupService.UpdateDeviceGroup(DatabaseContext, groupId, deviceGroup);
            return Ok();
        }

        /// <summary>
        /// Returns the device group dependencies
        /// </summary>
        /// <param name="groupId">The group id</param>
        /// <param name="includeSubgroups">Indicates whether to include subgroups</param>
        /// <param name="take">Number of items to take. By default it is 5.</param>
        /// <returns>Device Group dependencies</returns>
        [ConnectAuthorize(PermissionTypes.Groups, FunctionPermissions.Delete)]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid group id")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(EntityDependencyView), Description = "On success, return a EntityDependencyView")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/groups/{groupId:int}/get-all-dependencies"), HttpGet]
        public async Task<IActionResult> GetAllDependenciesOfGroupIdAsync([FromRoute(Name = "groupId")] int groupId, [FromQuery] bool includeSubgroups, [FromQuery] int take = 5)
        {
            // This read-only call is gated by the Groups Delete permission, not Read, so only
            // callers allowed to delete can list a group's dependencies. take caps the items
            // returned and is 5 unless the caller sets it.
            var result = await GroupDeletionService.GetAllDependenciesAsync(DatabaseContext, groupId, includeSubgroups, false, take);
            // The response goes through ControllerResponseHelper with an explicit 200 rather than
            // Ok(), so it is built from the current Request.
            return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, result);
        }

        /// <summary>
        /// Method to delete a device group model object.
        /// </summary>
        /// <param name="groupId">Id of the device group to delete</param>
        /// <returns>The result of the operation</returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Group id is being used by an automatic group mapping.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid group id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/groups/{groupId:int}"), HttpDelete]
        [DbContextTransactionFilter]
        [ConnectAuthorize(PermissionTypes.Groups, FunctionPermissions.Delete)]
        public async Task<IActionResult> DeleteGroupAsync([FromRoute(Name = "groupId")] int groupId)
        {
            // The continuation may resume on any thread. That is harmless because only Ok()
            // follows, and it needs no request-bound state.
            await GroupDeletionService.DeleteDeviceGroupAsync(DatabaseContext, groupId).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Method to delete a device group model object including its descendant groups.
        /// Devices registered in the group(s) will not be deleted.
        /// </summary>
        /// <param name="groupId">Id of the device group to delete(includes group and its descendants)</param>
        /// <returns>The result of the operation</returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Group or one of its subgroups is being used by an automatic group mapping.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid group id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/groups/{groupId:int}/tree"), HttpDelete]
        [DbContextTransactionFilter]
        [ConnectAuthorize(PermissionTypes.Groups, FunctionPermissions.Delete)]
        public async Task<IActionResult> DeleteGroupTreeAsync([FromRoute(Name = "groupId")] int groupId)
        {
            // Removes the group and every descendant group in one call. Devices registered in
            // those groups stay in place. Any group in the tree that is used by an automatic group
            // mapping makes the whole request fail with 400.
            await GroupDeletionService.DeleteDeviceGroupTreeAsync(DatabaseContext, groupId).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Returns all device types in a device group
        /// </summary>
        /// <param name="groupId">The ID of the device group</param>
        /// <param name="includeAbstract">Setting to determine whether to include abstract in the output or not</param>
        /// <returns>List of device types in the device group</returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<DeviceTypeView>), Description = "On success, return list of device types")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid group id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/groups/{groupId:int}/device-types"), HttpGet]
        [DbContextTransactionFilter]
        [ConnectAuthorize]
        public IActionResult GetDeviceTypesInGroup([FromRoute(Name = "groupId")] int groupId, [FromQuery(Name = "includeAbstract")] bool? includeAbstract)
        {
            // The single route id is wrapped in a one-element array so that this GET shares
            // GetDeviceTypesInGroups with the POST variant. An omitted includeAbstract means
            // false.
            var result = DeviceGroupService.GetDeviceTypesInGroups(DatabaseContext, new[] { groupId }, includeAbstract ?? false);
            return Ok(result);
        }

        /// <summary>
        /// Method to return a list of device types associated with the specified groups
        /// </summary>
        /// <param name="groupIds">A list of DeviceGroup identifiers</param>
        /// <param name="includeAbstract">Setting to determine whether to include abstract in the output or not</param>
        /// <returns>List of device types</returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<DeviceTypeView>), Description = "On success, return list of device types (including abstract types)")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "If groupIds array is null")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "One of the group ids is invalid.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/groups/device-types"), HttpPost]
        [ConnectAuthorize]
        public IActionResult GetDeviceTypesInGroupsAsPost([FromBody] int[] groupIds, [FromQuery(Name = "includeAbstract")] bool? includeAbstract)
        {
            // POST is used for a read so that a long id list travels in the body and not in the
            // URL. A missing body leaves groupIds null. No check is made here, and the value is
            // handed to the service as is.
            var result = DeviceGroupService.GetDeviceTypesInGroups(DatabaseContext, groupIds, includeAbstract ?? false);
            return Ok(result);
        }

        /// <summary>
        /// Method to fire action on the specified group
        /// </summary>
        /// <param name="groupId">The group id</param>
        /// <param name="inputAction">The input action to fire</param>
        /// <returns>The result of firing the specified action</returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.Forbidden, typeof(ErrorView), Description = "User does not have permission to execute the device action.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid group id.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null input action or invalid action.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/groups/{groupId:int}/actions"), HttpPost]
        [DbContextTransactionFilter]
        [ConnectAuthorize]
        public async Task<IActionResult> ExecuteGroupActionAsync([FromRoute(Name = "groupId")] int groupId, [FromBody] BrowserInputActionView inputAction)
        {
            var userSessionId = TokenUser.UserId;
            // The caller's permission set is passed along with the user id, so whether this user
            // may fire the action is decided per action inside the service. That is why the
            // endpoint itself needs only a plain ConnectAuthorize.
            await ActionFiringService.FireGroupActionAsync(DatabaseContext, groupId, inputAction, userSessionId, TokenUser.Permissions);
            return Ok();
        }

        /// <summary>
        /// Method to delete all devices in the specified group and all subgroups
        /// </summary>
        /// <param name="groupId">The group id</param>
        /// <returns>The result of the operation</returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null or invalid device ids or devices referenced in rules.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid group id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/groups/{groupId:int}/devices"), HttpDelete]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Delete)]
        public async Task<IActionResult> DeleteDevicesInGroup([FromRoute(Name = "groupId")] int groupId)
        {
            // This action removes the devices themselves, not just their membership, across the
            // group and all its subgroups. It is therefore gated by the Devices Delete permission
            // rather than a Groups permission.
            await DevicesService.DeleteAllDevicesInGroupAndSubgroupsAsync(DatabaseContext, groupId);
            return Ok();
        }

        /// <summary>
        /// Method to remove all devices in the specified group and all subgroups from the group(s)
        /// </summary>
        /// <param name="groupId">The group id</param>
        /// <returns>The result of the operation</returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid group id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/groups/{groupId:int}/remove-all-devices"), HttpDelete]
        [ConnectAuthorize]
        public async Task<IActionResult> RemoveAllDevicesFromGroupAndSubgroups([FromRoute(Name = "groupId")] int groupId)
        {
            // Unlike DeleteDevicesInGroup, this only detaches devices from the group and its
            // subgroups. The devices keep existing.
            await DeviceGroupService.RemoveAllDevicesFromGroupAndSubgroupsAsync(DatabaseContext, groupId);
            return Ok();
        }

        /// <summary>
        /// Method to move all devices between device groups
        /// </summary>
        /// <param name="fromGroupId">The source group id</param>
        /// <param name="toGroupId">The target group id</param>
        /// <returns><see cref="Ok"/></returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid group id.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Target group already contains the device or source and target are the same.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/groups/{fromGroupId:int}/move-all-devices-between-groups/{toGroupId:int}"), HttpPut]
        [ConnectAuthorize]
        public async Task<IActionResult> MoveAllDevicesBetweenGroups([FromRoute(Name = "fromGroupId")] int fromGroupId, [FromRoute(Name = "toGroupId")] int toGroupId)
        {
            // Devices leave fromGroupId and join toGroupId. Equal ids, or a target that already
            // holds a device, are documented as 400. No check is made here, so both cases are left
            // to the service.
            await DeviceGroupService.MoveAllDevicesBetweenGroupsAsync(DatabaseContext, fromGroupId, toGroupId);
            return Ok();
        }

        /// <summary>
        /// Method to copy all devices between device groups
        /// </summary>
        /// <param name="fromGroupId">The source group Id</param>
        /// <param name="toGroupId">The target group Id</param>
        /// <returns><see cref="Ok"/></returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid group id.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Target group already contains the device or source and target are the same.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/groups/{fromGroupId:int}/copy-all-devices-between-groups/{toGroupId:int}"), HttpPut]
        [ConnectAuthorize]
        public async Task<IActionResult> CopyAllDevicesBetweenGroups([FromRoute(Name = "fromGroupId")] int fromGroupId, [FromRoute(Name = "toGroupId")] int toGroupId)
        {
            // Devices stay in fromGroupId and are added to toGroupId. The same 400 cases as for a
            // move apply, and they too are left to the service.
            await DeviceGroupService.CopyAllDevicesBetweenGroupsAsync(DatabaseContext, fromGroupId, toGroupId);
            return Ok();
        }

        /// <summary>
        /// Returns the device group groups that correspond to the given group id
        /// </summary>
        /// <param name="groupId">The group id</param>
        /// <returns>Device Group groups</returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<DeviceGroupView>), Description = "On success, return Ok")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid group id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/groups/{groupId:int}/related-groups"), HttpGet]
        [ConnectAuthorize]
        public IActionResult GetRelatedGroups([FromRoute(Name = "groupId")] int groupId)
        {
            var result = DeviceGroupService.GetRelatedGroups(DatabaseContext, groupId);

            return Ok(result);
        }

        /// <summary>
        /// Gets the usage of the device group.
        /// </summary>
        /// <param name="groupId">Id of the device group to get its usage</param>
        /// <returns><see cref="DeviceGroupUsageView"/></returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(DeviceGroupUsageView), Description = "On success, return Ok")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid group id.")]
        [SwaggerResponse(HttpStatusCode.Forbidden, typeof(ErrorView), Description = "User does not have permission to access the group.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpGet]
        [Route("api/groups/{groupId:int}/usage")]
        [ConnectAuthorize(PermissionTypes.Groups, FunctionPermissions.Read, PermissionTypes.Devices, FunctionPermissions.Read)]
        public async Task<IActionResult> GetGroupUsage([FromRoute(Name = "groupId")] int groupId)
        {
            // The mappings service is passed as an argument because usage includes group mappings,
            // which this service does not hold itself. Access requires both Groups Read and
            // Devices Read.
            var result = await DeviceGroupService.GetDeviceGroupUsage(DatabaseContext, groupId, GroupMappingsService);
            return Ok(result);
        }
    }
}
