using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Serilog;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services.ActivityTracking;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.ActivityTracking;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    /// <summary>
    /// Activity tracking controller.
    /// </summary>
    public class ActivityTrackingController : BaseApiController
    {
        /// <summary>
        /// The logger is scoped to this controller type so its entries carry the class as their
        /// source context.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set only in the constructor and never replaced, so every action on one controller
        /// instance uses the same service.
        /// </summary>
        private IActivityTrackingService ActivityTrackingService { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ActivityTrackingController(IActivityTrackingService activityTrackingService)
        {
            // The service comes from dependency injection; each action hands it the
            // DatabaseContext taken from the base controller together with the request options.
            ActivityTrackingService = activityTrackingService;
        }

        /// <summary>
        /// Returns a list of the tracking initiators after applying pagination and the filter.
        /// </summary>
        /// <param name="pageAndFilterOptions">
        /// Optional options to include filtering
        /// </param>
        /// <remarks>
        /// By default, the response will be paginated and sorted by ID in ascending order.  If you want to apply filters, you can either:
        /// <ol>
        /// <li>Specify the filters in query string parameters: e.g. <pre>?FilterPropertyName=value</pre></li>
        /// <li>Specify filters in JSON as the request content</li>
        /// </ol>
        /// If you specify the filter in JSON, you can optionally include the page parameters in the JSON payload instead of using query string parameters.
        /// </remarks>
        [ConnectAuthorize(new[] { PermissionTypes.DeviceActionNormal, PermissionTypes.DeviceActionProducesDataFile, PermissionTypes.DeviceActionApplyConfiguration, PermissionTypes.DeviceActionDownloadFile, PermissionTypes.DeviceActionCheckIn }, FunctionPermissions.Read)]
        [Route("api/tracking/activities/initiators")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<TrackableItemsView>), Description = "On success, return list of ...")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPost]
        public async Task<IActionResult> GetActivityInitiators([FromBody] ActivityPageAndFilterOptions pageAndFilterOptions = null)
        {
            // A request with no body binds to null, so an empty options object stands in and the
            // service always receives a non-null filter; its page and filter defaults then govern
            // the result, which the remarks describe as paginated and sorted by ID ascending.
            pageAndFilterOptions ??= new ActivityPageAndFilterOptions();
            // The same options object goes in twice, once as the filter and once through its
            // PageOptions, so paging values sent in the JSON body travel with the filter; the
            // total count that comes back is taken before paging, not from the page size.
            var resultsSet = await ActivityTrackingService.GetPageOfInitiatorsAsync(DatabaseContext, pageAndFilterOptions, pageAndFilterOptions.PageOptions);
            // Select is deferred, so each item becomes a TrackableItemsView only when the response
            // is serialized; a failing view constructor therefore surfaces during writing, after
            // the status and headers are chosen.
            var result = resultsSet.Items.Select(x => new TrackableItemsView(x));

            // The header has to be added before the response body starts, because headers cannot
            // change once it is sent. Add throws if "total-count" already exists, so this line
            // must run once per request. Clients page with it: 45 matches at 20 per page gives
            // three pages.
            Response.Headers.Add("total-count", resultsSet.TotalCount.ToString());
            // Status 200 is returned even for an empty page; the client tells an empty result
            // apart by a "total-count" of 0.
            return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, result);
        }

        /// <summary>
        /// Returns a list of the tracking activities after applying pagination and the filter.
        /// </summary>
        /// <param name="pageAndFilterOptions">
        /// Optional options to include filtering
        /// </param>
        /// <remarks>
        /// By default, the response will be paginated and sorted by ID in ascending order.  If you want to apply filters, you can either:
        /// <ol>
        /// <li>Specify the filters in query string parameters: e.g. <pre>?FilterPropertyName=value</pre></li>
        /// <li>Specify filters in JSON as the request content</li>
        /// </ol>
        /// If you specify the filter in JSON, you can optionally include the page parameters in the JSON payload instead of using query string parameters.
        /// </remarks>
        [ConnectAuthorize(new[] { PermissionTypes.DeviceActionNormal, PermissionTypes.DeviceActionProducesDataFile, PermissionTypes.DeviceActionApplyConfiguration, PermissionTypes.DeviceActionDownloadFile, PermissionTypes.DeviceActionCheckIn }, FunctionPermissions.Read)]
        [Route("api/tracking/activities")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<TrackableItemsView>), Description = "On success, return list of ...")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPost]
        public async Task<IActionResult> GetActivities([FromBody] ActivityPageAndFilterOptions pageAndFilterOptions = null)
        {
            // An absent body binds to null, so a default options object is used and the service
            // never gets a null filter or page source.
            pageAndFilterOptions ??= new ActivityPageAndFilterOptions();
            // Filter and paging both come from the one options object, so page values given in the
            // body apply here.
            var resultsSet = await ActivityTrackingService.GetPageOfActivitiesAsync(DatabaseContext, pageAndFilterOptions, pageAndFilterOptions.PageOptions);
            var result = resultsSet.Items.Select(x => new TrackableItemsView(x));

            // Must be added before the body is written and only once, because Add throws on an
            // existing key.
            Response.Headers.Add("total-count", resultsSet.TotalCount.ToString());
            return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, result);
        }

        /// <summary>
        /// Returns a list of the tracking actions after applying pagination and the filter.
        /// </summary>
        /// <param name="pageAndFilterOptions">
        /// Optional options to include filtering
        /// </param>
        /// <remarks>
        /// By default, the response will be paginated and sorted by ID in ascending order.  If you want to apply filters, you can either:
        /// <ol>
        /// <li>Specify the filters in query string parameters: e.g. <pre>?FilterPropertyName=value</pre></li>
        /// <li>Specify filters in JSON as the request content</li>
        /// </ol>
        /// If you specify the filter in JSON, you can optionally include the page parameters in the JSON payload instead of using query string parameters.
        /// </remarks>
        [ConnectAuthorize(new[] { PermissionTypes.DeviceActionNormal, PermissionTypes.DeviceActionProducesDataFile, PermissionTypes.DeviceActionApplyConfiguration, PermissionTypes.DeviceActionDownloadFile, PermissionTypes.DeviceActionCheckIn }, FunctionPermissions.Read)]
        [Route("api/tracking/activities/actions")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<TrackableItemsView>), Description = "On success, return list of ...")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPost]
        public async Task<IActionResult> GetActivityActions([FromBody] ActivityPageAndFilterOptions pageAndFilterOptions = null)
        {
            // A missing body falls back to default options, so the call below never sees a null
            // filter.
            pageAndFilterOptions ??= new ActivityPageAndFilterOptions();
            var resultsSet = await ActivityTrackingService.GetPageOfActionsAsync(DatabaseContext, pageAndFilterOptions, pageAndFilterOptions.PageOptions);
            var result = resultsSet.Items.Select(x => new TrackableItemsView(x));

            // Set once and before writing, as with the other lists; Add rejects a duplicate key.
            Response.Headers.Add("total-count", resultsSet.TotalCount.ToString());
            return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, result);
        }

        /// <summary>
        /// Returns a list of the tracking targets after applying pagination and the filter.
        /// </summary>
        /// <param name="pageAndFilterOptions">
        /// Optional options to include filtering
        /// </param>
        /// <remarks>
        /// By default, the response will be paginated and sorted by ID in ascending order.  If you want to apply filters, you can either:
        /// <ol>
        /// <li>Specify the filters in query string parameters: e.g. <pre>?FilterPropertyName=value</pre></li>
        /// <li>Specify filters in JSON as the request content</li>
        /// </ol>
        /// If you specify the filter in JSON, you can optionally include the page parameters in the JSON payload instead of using query string parameters.
        /// </remarks>
        [ConnectAuthorize(new[] { PermissionTypes.DeviceActionNormal, PermissionTypes.DeviceActionProducesDataFile, PermissionTypes.DeviceActionApplyConfiguration, PermissionTypes.DeviceActionDownloadFile, PermissionTypes.DeviceActionCheckIn }, FunctionPermissions.Read)]
        [Route("api/tracking/activities/targets")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<TrackableItemsView>), Description = "On success, return list of ...")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPost]
        public async Task<IActionResult> GetActivityTargets([FromBody] ActivityPageAndFilterOptions pageAndFilterOptions = null)
        {
            // An empty request is treated as default filter and paging rather than as an error.
            pageAndFilterOptions ??= new ActivityPageAndFilterOptions();
            var resultsSet = await ActivityTrackingService.GetPageOfTargetsAsync(DatabaseContext, pageAndFilterOptions, pageAndFilterOptions.PageOptions);
            var result = resultsSet.Items.Select(x => new TrackableItemsView(x));

            // The count covers all matching targets, not just this page, so clients can compute
            // the page count.
            Response.Headers.Add("total-count", resultsSet.TotalCount.ToString());
            return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, result);
        }

        /// <summary>
        /// Returns a list of the tracking executions after applying pagination and the filter.
        /// </summary>
        /// <param name="pageAndFilterOptions">
        /// Optional options to include filtering
        /// </param>
        /// <remarks>
        /// By default, the response will be paginated and sorted by ID in ascending order.  If you want to apply filters, you can either:
        /// <ol>
        /// <li>Specify the filters in query string parameters: e.g. <pre>?FilterPropertyName=value</pre></li>
        /// <li>Specify filters in JSON as the request content</li>
        /// </ol>
        /// If you specify the filter in JSON, you can optionally include the page parameters in the JSON payload instead of using query string parameters.
        /// </remarks>
        [ConnectAuthorize(new[] { PermissionTypes.DeviceActionNormal, PermissionTypes.DeviceActionProducesDataFile, PermissionTypes.DeviceActionApplyConfiguration, PermissionTypes.DeviceActionDownloadFile, PermissionTypes.DeviceActionCheckIn }, FunctionPermissions.Read)]
        [Route("api/tracking/activities/executions")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<TrackableItemsView>), Description = "On success, return list of ...")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPost]
        public async Task<IActionResult> GetActivityExecutions([FromBody] ActivityPageAndFilterOptions pageAndFilterOptions = null)
        {
            // A null body is replaced so the filter and its PageOptions can both be read.
            pageAndFilterOptions ??= new ActivityPageAndFilterOptions();
            var resultsSet = await ActivityTrackingService.GetPageOfExecutionsAsync(DatabaseContext, pageAndFilterOptions, pageAndFilterOptions.PageOptions);
            var result = resultsSet.Items.Select(x => new TrackableItemsView(x));

            // The header is added before the response starts; adding it twice would throw.
            Response.Headers.Add("total-count", resultsSet.TotalCount.ToString());
            return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, result);
        }

        /// <summary>
        /// Returns a list of the tracking artifacts after applying pagination and the filter.
        /// </summary>
        /// <param name="pageAndFilterOptions">
        /// Optional options to include filtering
        /// </param>
        /// <remarks>
        /// By default, the response will be paginated and sorted by ID in ascending order.  If you want to apply filters, you can either:
        /// <ol>
        /// <li>Specify the filters in query string parameters: e.g. <pre>?FilterPropertyName=value</pre></li>
        /// <li>Specify filters in JSON as the request content</li>
        /// </ol>
        /// If you specify the filter in JSON, you can optionally include the page parameters in the JSON payload instead of using query string parameters.
        /// </remarks>
        [ConnectAuthorize(new[] { PermissionTypes.DeviceActionNormal, PermissionTypes.DeviceActionProducesDataFile, PermissionTypes.DeviceActionApplyConfiguration, PermissionTypes.DeviceActionDownloadFile, PermissionTypes.DeviceActionCheckIn }, FunctionPermissions.Read)]
        [Route("api/tracking/activities/artefacts")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<TrackableItemsView>), Description = "On success, return list of ...")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPost]
        public async Task<IActionResult> GetActivityArtifacts([FromBody] ActivityPageAndFilterOptions pageAndFilterOptions = null)
        {
            // Default options stand in for a missing body, giving the default page and order.
            pageAndFilterOptions ??= new ActivityPageAndFilterOptions();
            // The route spells "artefacts" and the service method matches it, while the action
            // says "Artifacts"; clients call the route, so renaming the method alone leaves the
            // URL as it is.
            var resultsSet = await ActivityTrackingService.GetPageOfArtefactsAsync(DatabaseContext, pageAndFilterOptions, pageAndFilterOptions.PageOptions);
            var result = resultsSet.Items.Select(x => new TrackableItemsView(x));

            // Added before the body is written, once per request, since Add throws on a repeated
            // key.
            Response.Headers.Add("total-count", resultsSet.TotalCount.ToString());
            return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, result);
        }

    }
}
