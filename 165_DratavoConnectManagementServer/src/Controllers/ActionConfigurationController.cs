/*
 * Exposes HTTP endpoints for creating, updating, deleting and reading action configurations, and
 * each action hands its input, together with the inherited DatabaseContext, to the injected
 * IActionConfigurationService and answers with 200. No action catches exceptions. A failure thrown
 * by the service leaves the action before the success log line. The error statuses in the
 * SwaggerResponse attributes are therefore produced further up the pipeline, for example by
 * ConnectExceptionHandler turning BaseException types into 400, 403, 404 or 500 with an ErrorView
 * body. Three of the read endpoints also report a count in a total-count response header next to
 * the JSON body.
 */
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Serilog;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services.Configuration;
using Dratavo.Connect.ManagementServer.WebEntities.Configurations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    /// <summary>
    /// Every action's ConnectAuthorize attribute names ConfigModify with a function permission
    /// matching the operation. The three lookup actions also name Devices with Read.
    /// </summary>
    public class ActionConfigurationController : BaseApiController
    {
        #region Properties

        /// <summary>
        /// Static logger that carries this class as its source context. GetCurrentMethod runs
        /// inside the static initializer, so its DeclaringType is this controller, and all requests
        /// share the one logger.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Set once by the constructor and never replaced, so every request handled by this
        /// instance uses the same service object.
        /// </summary>
        private IActionConfigurationService ActionConfigurationService { get; }

        #endregion

        #region Constructor

        public ActionConfigurationController(IActionConfigurationService actionConfigurationService)
        {
            ActionConfigurationService = actionConfigurationService;
        }

        #endregion

        #region Add/Update Action Configuration

        /// <summary>
        /// Creates an action configuration
        /// </summary>
        /// <param name="actionConfigurationView">Action Configuration</param>
        /// <return>200: on success</return>
        [HttpPost, Route("api/configuration/add-action-configuration"), ConnectAuthorize(PermissionTypes.ConfigModify, FunctionPermissions.Create)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.Forbidden, typeof(WebEntities.ErrorView), Description = "User does not have permission to execute one of the action configuration's device actions.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(WebEntities.ErrorView), Description = "Invalid device type or actionInput")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(WebEntities.ErrorView), Description = "Invalid actionConfigurationView or invalid action configuration name or empty action configuration inputs")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(WebEntities.ErrorView), Description = "Internal system errors.")]
        public async Task<IActionResult> AddActionConfigurationAsync([FromBody] ActionConfigurationView actionConfigurationView)
        {
            // This method does no checks of its own. The documented Forbidden, NotFound and
            // BadRequest outcomes can only come from this service call or from filters such as
            // ConnectAuthorize. Any failure throws, so the log line below is reached only after a
            // successful add.
            await ActionConfigurationService.AddActionConfigurationAsync(DatabaseContext, actionConfigurationView);
            Log.Information("Successfully created a new configuration");

            // The body is empty, so this response gives the caller no identifier for the new
            // configuration.
            return Ok();
        }

        /// <summary>
        /// Updates an action configuration
        /// </summary>
        /// <param name="actionConfigurationView">Action Configuration</param>
        [HttpPost, Route("api/configuration/update-action-configuration"), ConnectAuthorize(PermissionTypes.ConfigModify, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.Forbidden, typeof(WebEntities.ErrorView), Description = "User does not have permission to execute one of the action configuration's device actions.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(WebEntities.ErrorView), Description = "Invalid device type or actionInput")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(WebEntities.ErrorView), Description = "Invalid actionConfigurationView or invalid action configuration id or invalid action configuration name or empty action configuration inputs")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(WebEntities.ErrorView), Description = "Internal system errors.")]
        public async Task<IActionResult> UpdateActionConfigurationAsync([FromBody] ActionConfigurationView actionConfigurationView)
        {
            // Only the view is passed, so which configuration is updated is decided from the view
            // and not from the route. As with the add, the log is written only once the awaited
            // call returns without throwing.
            await ActionConfigurationService.UpdateActionConfigurationAsync(DatabaseContext, actionConfigurationView);
            Log.Information("Successfully updated action configuration");

            return Ok();
        }

        #endregion

        #region Delete Action Configurations

        /// <summary>
        /// Deletes the specified Action Configurations.
        /// </summary>
        /// <param name="actionConfigurationIds">List of configuration IDs</param>
        [HttpDelete, Route("api/configuration/delete-action-configuration"), ConnectAuthorize(PermissionTypes.ConfigModify, FunctionPermissions.Delete)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(WebEntities.ErrorView), Description = "Invalid action configuration ids or some action configuration has linked configuration")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(WebEntities.ErrorView), Description = "Internal system errors.")]
        public async Task<IActionResult> DeleteActionConfigurationsAsync([FromBody] IEnumerable<int> actionConfigurationIds)
        {
            // The ids come from the JSON body of the DELETE request, and the whole set goes to the
            // service in one call. A rejection, such as an id that still has a linked
            // configuration, surfaces as an exception that skips the success log.
            await ActionConfigurationService.DeleteActionConfigurationByIdsAsync(DatabaseContext, actionConfigurationIds);
            Log.Information("Successfully deleted action configurations");

            return Ok();
        }

        #endregion

        #region Get Action Configurations

        /// <summary>
        /// Get all action configurations.
        /// </summary>
        /// <param name="sortProperty">The property used to sort the response.</param>
        /// <param name="sortAsc">Whether to sort in ascending or not.</param>
        /// <param name="skip">Number of skipped items</param>
        /// <param name="take">Number of taken items from the response</param>
        /// <response code="200">On success, return list of action configurations</response>
        [HttpGet, Route("api/configuration/display-action-configurations"), ConnectAuthorize(PermissionTypes.ConfigModify, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ActionConfigurationView>), Description = "On success, return list of action configurations")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(WebEntities.ErrorView), Description = "Internal system errors.")]
        public async Task<IActionResult> GetAllActionConfigurationsAsync([FromQuery] string sortProperty = null, [FromQuery] bool sortAsc = true, [FromQuery] int skip = 0, [FromQuery] int take = 100)
        {
            // Paging and sorting are left entirely to the service. With no query string the call
            // asks for skip 0, take 100, ascending order and a null sortProperty. The result
            // carries both the page of items and a TotalCount.
            var actionConfigurations = await ActionConfigurationService.GetAllActionConfigurationsAsync(DatabaseContext, sortProperty, sortAsc, skip, take);
            Log.Information("Successfully fetched all action configurations");

            // The body is a bare array of Items, so TotalCount travels in a header.
            // IHeaderDictionary.Add throws on a duplicate key, so this must remain the only place
            // that sets total-count for this request.
            Response.Headers.Add("total-count", actionConfigurations.TotalCount.ToString());
            return Ok(actionConfigurations.Items);
        }

        /// <summary>
        /// Gets action configurations by ids.
        /// </summary>
        /// <param name="actionConfigurationIds">List of action configuration Ids</param>
        [HttpGet, Route("api/configuration/display-action-configuration-by-ids"), ConnectAuthorize(PermissionTypes.ConfigModify, FunctionPermissions.Read, PermissionTypes.Devices, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ActionConfigurationView>), Description = "On success, return a list of action configurations")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(WebEntities.ErrorView), Description = "Invalid action configuration id")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(WebEntities.ErrorView), Description = "Internal system errors.")]
        public async Task<IActionResult> GetActionConfigurationByIdsAsync([FromQuery] int[] actionConfigurationIds)
        {
            // The ids bind from repeated query keys, so
            // ?actionConfigurationIds=3&actionConfigurationIds=7 gives [3, 7]. Unlike the list
            // endpoints, this one sends no total-count header.
            var actionConfigurations = (await ActionConfigurationService.GetActionConfigurationByIdsAsync(DatabaseContext, actionConfigurationIds));
            // The ids are joined with commas into the structured Join property, so the example
            // above logs 3,7.
            Log.Information("Successfully fetched action configuration for ids {Join}", string.Join(",", actionConfigurationIds));

            return Ok(actionConfigurations);
        }

        /// <summary>
        /// Gets action configurations by device type Ids.
        /// </summary>
        /// <param name="deviceTypeIds">List of action configuration DeviceTypeIds</param>
        /// <param name="configurationId">When the configuration ID is included, all action configurations included in this configuration is returned. Even action configs that match the device type IDs.</param>
        [HttpGet, Route("api/configuration/display-action-configuration-by-devicetype-id"), ConnectAuthorize(PermissionTypes.ConfigModify, FunctionPermissions.Read, PermissionTypes.Devices, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ActionConfigurationView>), Description = "On success, returns a list of action configurations")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(WebEntities.ErrorView), Description = "Invalid device type id")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(WebEntities.ErrorView), Description = "Internal system errors.")]
        public async Task<IActionResult> GetActionConfigurationByDeviceTypeIdsAsync([FromQuery] int[] deviceTypeIds, [FromQuery] int? configurationId)
        {
            // configurationId is null when the query omits it, and the service receives it
            // unchanged along with the device type ids.
            var actionConfigurations = await ActionConfigurationService.GetActionConfigurationByDeviceTypeIdsAsync(DatabaseContext, deviceTypeIds, configurationId);
            Log.Information("Successfully fetched action configurations for device type(s): {Join}", string.Join(",", deviceTypeIds));

            // This endpoint has no skip or take, so total-count is simply the number of items
            // returned in the body. Count() and ToList() each enumerate the returned sequence.
            Response.Headers.Add("total-count", actionConfigurations.Count().ToString());
            return Ok(actionConfigurations.ToList());
        }

        /// <summary>
        /// Gets action configurations by device Ids.
        /// </summary>
        /// <param name="deviceIds">List of action configuration DeviceIds</param>
        /// <param name="skipReadOnly">Skip read only device type.</param>
        [HttpPost, Route("api/configuration/display-action-configuration-by-device-id"), ConnectAuthorize(PermissionTypes.ConfigModify, FunctionPermissions.Read, PermissionTypes.Devices, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ActionConfigurationView>), Description = "On success, returns a list of action configurations")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(WebEntities.ErrorView), Description = "Invalid device id")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(WebEntities.ErrorView), Description = "Internal system errors.")]
        public async Task<IActionResult> GetActionConfigurationByDeviceIdsAsync([FromBody] int[] deviceIds, [FromQuery] bool skipReadOnly = false)
        {
            // This read uses POST so the device ids can travel in the JSON body. skipReadOnly
            // still comes from the query and defaults to false.
            var actionConfigurations = await ActionConfigurationService.GetActionConfigurationByDeviceIdsAsync(DatabaseContext, deviceIds, skipReadOnly);
            // Only the number of device ids is logged, not the ids themselves; a body of [4, 9,
            // 12] logs 3.
            Log.Information("Successfully fetched action configurations for {Count} device(s).", deviceIds.Count());

            // As in the device-type lookup, the header count equals the length of the returned
            // list.
            Response.Headers.Add("total-count", actionConfigurations.Count().ToString());
            return Ok(actionConfigurations.ToList());
        }

        #endregion
    }
}
