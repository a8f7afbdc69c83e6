using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Serilog;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.CertifiedDevices;
using Dratavo.Connect.ManagementServer.Services.DeviceViews;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    public class DeviceTypesController : BaseApiController
    {
        /// <summary>
        /// The logger is tagged with this controller's type, found by reflection once when the
        /// class is first used and shared by all instances.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// All four services come in through the constructor and are only read afterwards. Every
        /// action that needs the database also passes the per-request DatabaseContext from the base
        /// controller.
        /// </summary>
        public DeviceTypesController(IDeviceTypesService deviceTypesService, IActionRulesService actionRulesService, ICertifiedDevicesService certifiedDevicesService, IDeviceViewService deviceViewService)
        {
            DeviceTypesService = deviceTypesService;
            ActionRulesService = actionRulesService;
            CertifiedDevicesService = certifiedDevicesService;
            DeviceViewService = deviceViewService;
        }

        private IDeviceTypesService DeviceTypesService { get; }
        private IActionRulesService ActionRulesService { get; }
        private ICertifiedDevicesService CertifiedDevicesService { get; }
        private IDeviceViewService DeviceViewService { get; }

        /// <summary>
        /// Gets the list of device's types
        /// </summary>
        /// <param name="isAbstract">filter by abstract type (false by default)</param>
        /// <param name="query">search text</param>
        /// <param name="sortProperty">sorting property</param>
        /// <param name="sortAsc">sort ascending</param>
        /// <param name="skip">the number of records to skip (for pagination)</param>
        /// <param name="take">the record count to return (for pagination)</param>
        /// <returns>paginated list of device type views</returns>
        [Route("api/device-types")]
        [HttpGet]
        [ConnectAuthorize()]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<DeviceTypeView>), Description = "On success, return list of device types")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        public IActionResult GetDeviceTypes([FromQuery]bool? isAbstract = null, [FromQuery]string query = null, [FromQuery] string sortProperty = null, [FromQuery] bool sortAsc = true, [FromQuery] int skip = 0, [FromQuery] int take = 100)
        {
            // The query, sort and paging values go to the service unchanged. With no arguments the
            // call asks for skip 0, take 100, ascending, and no abstract or search filter.
            var deviceTypeInfos = DeviceTypesService.GetDeviceTypes(isAbstract, query, sortProperty, sortAsc, skip, take);
            // Only the current page goes in the body. The total before paging travels separately
            // in the header below.
            var objectResult = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, deviceTypeInfos.Items);
            // The header is added after the result object is built but before the action returns,
            // so it is still written with the response. Clients need the total-count value to page
            // through results, because the body holds one page only. Headers.Add adds a new key,
            // so nothing else in the pipeline should set this header first.
            Response.Headers.Add("total-count", deviceTypeInfos.TotalCount.ToString());
            return objectResult;
        }

        /// <summary>
        /// Gets the list of device's types by property semantic type
        /// </summary>
        /// <param name="semanticTypes">the list of property semantic types</param>
        /// <param name="deviceTypeRootFilter">filter for device type root</param>
        /// <returns>list of device type ids</returns>
        [Route("api/semantic-types/device-types")]
        [HttpGet]
        [ConnectAuthorize]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<int>), Description = "On success, return list of device type ids")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        public IActionResult GetDeviceTypesByPropertySemanticType([FromQuery] IReadOnlyCollection<WebEntities.DeviceViews.SemanticType> semanticTypes,
            IReadOnlyCollection<int> deviceTypeRootFilter = null)
        {
            // The service's result is returned as is. The semantic types come from the query
            // string, and deviceTypeRootFilter is optional and defaults to null.
            return Ok(DeviceTypesService.GetDeviceTypeIdsByPropertySemanticType(semanticTypes, deviceTypeRootFilter));
        }

        /// <summary>
        /// Activate device type(s)
        /// </summary>
        /// <param name="ids">List of device type ids</param>
        /// <param name="forValidate">Boolean to check whether to activate/deactivate directly or just for validation</param>
        [ConnectAuthorize(PermissionTypes.DeviceTypeDefinition, FunctionPermissions.Update)]
        [Route("api/device-types/activate")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<DeviceTypeView>), Description = "On success, return list of device types")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device type id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPut]
        public async Task<IActionResult> ActivateDeviceTypes([FromBody] List<int> ids, [FromQuery] bool forValidate = true)
        {
            // Activation and deactivation share one service method, and this flag picks the
            // direction. forValidate defaults to true, so a caller has to pass false explicitly to
            // have the change applied.
            var response = await DeviceTypesService.ActivateDeactivateDeviceTypes(DatabaseContext, ids, deactivatingDeviceTypes: false, forValidate);
            return Ok(response);
        }

        /// <summary>
        /// Deactivate device type(s)
        /// </summary>
        /// <param name="ids">List of device type ids</param>
        /// <param name="forValidate">Boolean to check whether to activate/deactivate directly or just for validation</param>
        [ConnectAuthorize(PermissionTypes.DeviceTypeDefinition, FunctionPermissions.Update)]
        [Route("api/device-types/deactivate")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<DeviceTypeView>), Description = "On success, return list of device types")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device type id.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Device exists which belongs to one of the device types to be deactivated")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "One of the device types is being used in a rule and can not be deactivated")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPut]
        public async Task<IActionResult> DeactivateDeviceTypes([FromBody] List<int> ids, [FromQuery] bool forValidate = true)
        {
            // This is the same call as activation with the flag reversed. The documented
            // bad-request cases, devices or rules still using a type, depend on how the service
            // handles the flag.
            var response = await DeviceTypesService.ActivateDeactivateDeviceTypes(DatabaseContext, ids, deactivatingDeviceTypes: true, forValidate);
            return Ok(response);
        }

        /// <summary>
        /// Gets the actions for the provided device type ids
        /// </summary>
        /// <param name="deviceTypeIds">Ids of the device types for which actions are required</param>
        /// <param name="permFilterDeviceIds">Device ids for filtering permissions (comma separated)</param>
        /// <param name="permFilterDeviceGroupIds">Device group ids for filtering permissions (comma separated)</param>
        /// <returns>Retrieves the device type actions</returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(Dictionary<int, IEnumerable<ActionFormView>>), Description = "On success, return dictionary of actions of devicetypes")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device type id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/device-types/actions")]
        [HttpGet]
        [ConnectAuthorize()]
        public async Task<IActionResult> GetDeviceTypeActions([FromQuery]string deviceTypeIds, [FromQuery]string permFilterDeviceIds, [FromQuery]string permFilterDeviceGroupIds)
        {
            // The caller's permissions come from the token and are passed on, so the service can
            // limit which actions are returned to this user.
            var tokenUserPermissions = TokenUser.Permissions;
            // Each comma-separated query value is converted and copied into an array once. That
            // way the service gets fixed collections rather than sequences that would be re-parsed
            // each time they are enumerated.
            var descriptorIds = deviceTypeIds.ConvertCsvToEnumerable().ToArray();
            var permissionFilterDeviceIds = permFilterDeviceIds.ConvertCsvToEnumerable().ToArray();
            var permissionFilterDeviceGroupIds = permFilterDeviceGroupIds.ConvertCsvToEnumerable().ToArray();
            // The device and device-group id lists narrow the permission check only. They do not
            // choose which device types are queried.
            var actions = await ActionRulesService.GetDeviceTypeActions(DatabaseContext, descriptorIds, tokenUserPermissions, permissionFilterDeviceIds, permissionFilterDeviceGroupIds);
            return Ok(actions);
        }

        /// <summary>
        /// Gets the properties for the provided device type ids
        /// </summary>
        /// <param name="deviceTypeIds">Ids of the device types for which actions are required</param>
        /// <returns>Retrieves the device type properties</returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(Dictionary<int, IEnumerable<ProfilePropertyView>>), Description = "On success, return dictionary of device type properties")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device type id")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "If devicetypeIds array is null")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/device-types/properties")]
        [HttpGet]
        [ConnectAuthorize()]
        public IActionResult GetDeviceTypeProperties([FromQuery]string deviceTypeIds)
        {
            // Unlike the actions endpoint, this sequence is passed on without being copied into an
            // array.
            var descriptorIds = deviceTypeIds.ConvertCsvToEnumerable();
            var semanticTypeProfileProperties = DeviceTypesService.GetDeviceTypeProperties(descriptorIds);
            // The body is serialized here rather than by the MVC formatter. A null naming policy
            // keeps property names exactly as declared in C#, where the framework default would
            // otherwise camel-case them for this response. Changing this changes the JSON field
            // names clients read.
            var json = JsonSerializer.Serialize(semanticTypeProfileProperties, new JsonSerializerOptions { PropertyNamingPolicy = null });
            // The string is already JSON, so it is returned as raw content with an explicit media
            // type to stop it being encoded a second time.
            return Content(json, "application/json");
        }

        /// <summary>
        /// Gets the properties for the provided device type ids by semantic type
        /// </summary>
        /// <param name="semanticType">semantic type for filtering</param>
        /// <param name="deviceTypeId">Id of the device type to be filtered</param>
        /// <returns>Retrieves the device type properties</returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(Dictionary<int, IEnumerable<ProfilePropertyView>>), Description = "On success, return dictionary of device type properties")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device type id")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/device-types/properties/semantic-type")]
        [HttpGet]
        [ConnectAuthorize()]
        public IActionResult GetDeviceTypePropertiesBySemanticType([FromQuery] WebEntities.DeviceViews.SemanticType semanticType, [FromQuery]int? deviceTypeId = null)
        {
            // A null deviceTypeId is passed through as is, which leaves the service to decide what
            // no device type filter means.
            return Ok(DeviceTypesService.GetDeviceTypePropertiesBySemanticType(semanticType, deviceTypeId));
        }

        /// <summary>
        /// Gets the list of macros provided device type ids
        /// </summary>
        /// <param name="deviceTypeIds">Ids of the device types for which macros are required</param>
        /// <returns>Retrieves the device type macros</returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<string>), Description = "On success, returns a list of valid autonaming macros")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device type id")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "If devicetypeIds array is null")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/device-types/macros")]
        [HttpGet]
        [ConnectAuthorize()]
        public IActionResult GetDeviceTypeMacros([FromQuery] int[] deviceTypeIds)
        {
            // The ids are bound straight from repeated query values into an int array, unlike the
            // CSV strings the actions and properties endpoints parse.
            var macros = DeviceTypesService.GetDeviceTypeMacros(DatabaseContext, deviceTypeIds);
            return Ok(macros);
        }

        /// <summary>
        /// Gets the excluded properties for the provided device type ids
        /// </summary>
        /// <param name="deviceTypeIds">Ids of the device types for which excluded properties are required</param>
        /// <returns>Retrieves the excluded device type properties</returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(Dictionary<int, IEnumerable<string>>), Description = "On success, return dictionary of excluded device type properties")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device type id")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "If devicetypeIds array is null")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/device-types/excluded-properties")]
        [HttpPost]
        [ConnectAuthorize()]
        public IActionResult GetExcludedDeviceTypeProperties([FromBody] int[] deviceTypeIds)
        {
            // This is a POST only so the id array can be carried in the request body. It reads
            // data and does not change it.
            return Ok(DeviceViewService.GetExcludedDeviceTypeProperties(DatabaseContext, deviceTypeIds));
        }

        /// <summary>
        /// Returns an "All certified devices" list
        /// </summary>
        /// <param name="query">search text</param>
        /// <param name="sortProperty">sorting property</param>
        /// <param name="sortAsc">sort ascending</param>
        /// <param name="skip">the number of records to skip (for pagination)</param>
        /// <param name="take">the record count to return (for pagination)</param>
        /// <returns>
        ///  Returns a list of all certified devices
        /// </returns>
        [Route("api/device-types/certified-devices")]
        [HttpGet]
        [ConnectAuthorize()]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<CertifiedDeviceView>), Description = "On success, return list of all certified devices")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid query or sort parameters.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        public IActionResult GetCertifiedDevices([FromQuery] string query = null, [FromQuery] string sortProperty = null, [FromQuery] bool sortAsc = true, [FromQuery] int skip = 0, [FromQuery] int take = 1000)
        {
            // The default page size is 1000 here, where the device type lists use 100.
            var results = CertifiedDevicesService.GetCertifiedDevices(query, sortProperty, sortAsc, skip, take);
            var objectResult = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, results.Items);
            // As with the device type list, the body holds one page and the total count goes in
            // the header.
            Response.Headers.Add("total-count", results.TotalCount.ToString());
            return objectResult;
        }


        /// <summary>
        /// Returns a bitmap file of a device image based in model name
        /// </summary>
        /// <returns>
        ///The requested device image (.png)
        /// </returns>
        /// <remarks>
        /// For client consumption, should return an HttpResponseMessage
        /// </remarks>
        [Route("api/device-types/certified-devices/image")]
        [HttpGet]
        [ConnectAuthorize()]
        [SwaggerResponse(HttpStatusCode.OK, typeof(HttpResponseMessage), Description = "On success, return device image")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null or empty model name")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "If device type is invalid or device image does not exist")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        public IActionResult GetDeviceImage([FromQuery] int deviceTypeId, [FromQuery] string modelName)
        {
            // The service resolves the image from the device type and model name. Its tuple
            // supplies both the stream and the second value that is passed to File.
            var (src, fileName) = CertifiedDevicesService.GetDeviceImage(deviceTypeId, modelName);
            // Marking the response as an attachment asks browsers to download the image rather
            // than show it inline.
            Response.Headers.ContentDisposition = "attachment";
            return File(src, fileName);
        }

        /// <summary>
        /// Returns a bitmap file of a device image based in device type id
        /// </summary>
        /// <returns>
        ///The requested device image (.png)
        /// </returns>
        /// <remarks>
        /// For client consumption, should return an HttpResponseMessage
        /// </remarks>
        [Route("api/device-types/{deviceTypeId:int}/carousel-image")]
        [HttpGet]
        [ConnectAuthorize()]
        [SwaggerResponse(HttpStatusCode.OK, typeof(HttpResponseMessage), Description = "On success, return device image")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "If device type is invalid or model name is invalid")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        public IActionResult GetPredefinedDeviceCarouselImage([FromRoute(Name = "deviceTypeId")] int deviceTypeId, [FromQuery] string modelName, [FromQuery] int index = 0)
        {
            // index chooses one image out of the model's carousel, starting from 0 by default.
            var (src, fileName, totalCount) = CertifiedDevicesService.GetDeviceCarouselImage(deviceTypeId, modelName, index);
            // Here total-count is the number of carousel images rather than a record count.
            // Clients use it to know the valid range of index values, for example 0 to 2 when the
            // count is 3.
            Response.Headers.Add("total-count", totalCount.ToString());
            Response.Headers.ContentDisposition = "attachment";
            return File(src, fileName);
        }

        /// <summary>
        /// Returns a bitmap file of a device image based in device type id
        /// </summary>
        /// <returns>
        ///The requested device image (.png)
        /// </returns>
        /// <remarks>
        /// For client consumption, should return an HttpResponseMessage
        /// </remarks>
        [Route("api/device-types/{deviceTypeId:int}/image")]
        [HttpGet]
        [ConnectAuthorize()]
        [SwaggerResponse(HttpStatusCode.OK, typeof(HttpResponseMessage), Description = "On success, return device image")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "If device type is invalid")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        public async Task<IActionResult> GetDeviceCarouselImageAsync([FromRoute(Name = "deviceTypeId")] int deviceTypeId, [FromQuery] string contentId)
        {
            // The image is looked up by content id within the device type. ConfigureAwait(false)
            // only affects where the rest of the method resumes.
            var (src, fileName) = await CertifiedDevicesService.GetDeviceCarouselImageFromIdAsync(DatabaseContext, deviceTypeId, contentId).ConfigureAwait(false);
            // The Expires header is set one year ahead of the server's local clock, so clients may
            // cache an image by content id for that long. A renamed or deleted image can therefore
            // still be served from a client cache.
            Response.GetTypedHeaders().Expires = new DateTimeOffset(DateTime.Now.AddYears(1));
            // The response is also marked as a download, as with the model-name image endpoint.
            Response.Headers.ContentDisposition = "attachment";
            return File(src, fileName);
        }

        /// <summary>
        /// Upload a device driver image
        /// </summary>
        /// <param name="deviceTypeId">device type id</param>
        /// <param name="imageName">image name</param>
        /// <returns>200 ok or error</returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Uploaded request content format is invalid or exceeds maximum size")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "If device type is invalid")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/device-types/{deviceTypeId:int}/image")]
        [HttpPost]
        [ConnectAuthorize()]
        public async Task<IActionResult> UploadDeviceImageAsync([FromRoute(Name = "deviceTypeId")] int deviceTypeId, [FromQuery] string imageName)
        {
            // The whole request is handed to the service, which reads the image body itself. That
            // is why the action binds no body parameter, and why size and format checks happen
            // inside the service.
            await CertifiedDevicesService.UploadDeviceImageAsync(DatabaseContext, deviceTypeId, imageName, Request).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Rename a device driver image
        /// </summary>
        /// <param name="deviceTypeId">device type id</param>
        /// <param name="contentId">content id</param>
        /// <param name="name">new image name</param>
        /// <returns>200 ok or error</returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "If contentId has invalid format")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "If device type is invalid or device image does not exist")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/device-types/{deviceTypeId:int}/image")]
        [HttpPut]
        [ConnectAuthorize()]
        public async Task<IActionResult> RenameDeviceImageAsync([FromRoute(Name = "deviceTypeId")] int deviceTypeId, [FromQuery] string contentId, [FromQuery] string name)
        {
            // Renaming uses the same route as upload and delete, and the HTTP verb tells them
            // apart. contentId identifies the image and name is the new name.
            await CertifiedDevicesService.RenameImageAsync(DatabaseContext, deviceTypeId, contentId, name).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Delete a device driver image
        /// </summary>
        /// <param name="deviceTypeId">device type id</param>
        /// <param name="contentId">content id</param>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "If contentId has invalid format")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "If device type is invalid or device image does not exist")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/device-types/{deviceTypeId:int}/image")]
        [HttpDelete]
        [ConnectAuthorize()]
        public async Task<IActionResult> DeleteDeviceImageAsync([FromRoute(Name = "deviceTypeId")] int deviceTypeId, [FromQuery] string contentId)
        {
            // Only Ok is returned here. Missing images or a bad content id format are reported by
            // the service.
            await CertifiedDevicesService.DeleteImageAsync(DatabaseContext, deviceTypeId, contentId).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Gets the thumbnails image of the specified device type
        /// </summary>
        /// <param name="deviceTypeId">device type id</param>
        /// <returns>list of thumbnail images.</returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ThumbnailImageView>), Description = "On success, return device thumbnail images")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "If device type is invalid")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/device-types/{deviceTypeId:int}/thumbnail-images")]
        [HttpGet]
        [ConnectAuthorize()]
        public IActionResult GetDeviceThumbnailImages([FromRoute(Name = "deviceTypeId")] int deviceTypeId)
        {
            // The thumbnail list is not paged, so the count below is the full number of images for
            // the device type.
            var thumbnailImages = CertifiedDevicesService.GetDeviceThumbnailImages(DatabaseContext, deviceTypeId);
            var objectResult = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, thumbnailImages);
            // total-count is sent here too so clients can read every list endpoint the same way,
            // even though it always equals the body length.
            Response.Headers.Add("total-count", thumbnailImages.Count.ToString());
            return objectResult;
        }

        /// <summary>
        /// Gets all non-abstract device type infos
        /// </summary>
        /// <returns>List of non-abstract device type infos</returns>
        [Route("api/device-types/non-abstract/info")]
        [HttpGet]
        [ConnectAuthorize]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<DeviceTypeInfoView>), Description = "On success, return list of device type infos")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid query parameter")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        public IActionResult GetNonAbstractDeviceTypeInfos([FromQuery]string query = null, [FromQuery] string sortProperty = null, [FromQuery] bool sortAsc = true, [FromQuery] int skip = 0, [FromQuery] int take = 100)
        {
            // This is the same paged pattern as the main list, but it always excludes abstract
            // types and takes the database context.
            var paginatedItems = DeviceTypesService.GetNonAbstractDeviceTypeInfos(DatabaseContext, query, sortProperty, sortAsc, skip, take);
            var objectResult = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, paginatedItems.Items);
            Response.Headers.Add("total-count", paginatedItems.TotalCount.ToString());
            return objectResult;
        }

        /// <summary>
        /// Checks whether there is any difference between the uploaded DTD and already installed DTD.
        /// </summary>
        /// <returns>A list of diff between the uploaded DTD and already installed DTD</returns>
        [HttpPost]
        [Route("api/device-types/compare-dtd")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<TypesUpdateDiffView>), Description = "On success, return list of TypesUpdateDiffView if there is any difference with the installed version of DTD")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Uploaded content is empty or does not have multipart content")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "SemanticModels folder is not present in uploaded zip")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "ProtocolDefinitions folder is not present in uploaded zip")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Semantic model files are invalid")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Protocol definition files are invalid")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize(PermissionTypes.DeviceTypeDefinition, FunctionPermissions.Update)]
        public async Task<IActionResult> CompareDeviceTypeZipFileAsync()
        {
            // A new id is made for every upload. It names this comparison so a later install or
            // cancel call can refer to the same uploaded package.
            var sessionId = Guid.NewGuid().ToString();
            // The id is logged at debug level so the upload can be matched with the later install
            // or cancel requests in the logs.
            Log.Debug("UUID for the DTD upload {SessionId}", sessionId);

            // The raw request is passed on because the service reads the multipart zip from the
            // body itself.
            var result = await DeviceTypesService.CompareDtdAsync(Request, sessionId);
            var objectResult = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, result);
            // The session id goes back only in this header. A client that drops it cannot install
            // or cancel this upload.
            Response.Headers.Add("sessionId", sessionId);
            return objectResult;
        }

        /// <summary>
        /// Installed the uploaded DTD.
        /// </summary>
        /// <param name="sessionId">Session Id for the uploaded DTD which needs to be installed.</param>
        /// <returns>None</returns>
        [HttpPost]
        [Route("api/device-types/install-dtd/{sessionId}")]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "If a given sessionId is in the process of installation")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "If a given sessionId folder does not exist")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "predefined folder does not present in uploaded zip")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "SemanticModels folder is not present in uploaded zip")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "ProtocolDefinitions folder is not present in uploaded zip")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Semantic model files are invalid")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize(PermissionTypes.DeviceTypeDefinition, FunctionPermissions.Update)]
        public async Task<IActionResult> InstallDeviceTypeZipFileAsync([FromRoute(Name = "sessionId")] string sessionId)
        {
            // The session id from the compare step picks which uploaded package to install. The
            // other two arguments are fixed for this endpoint.
            await DeviceTypesService.InstallDtdAsync(sessionId, true, null).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Cancels the DTD installation for the given session id.
        /// </summary>
        /// <param name="sessionId">The session id whose installation needs to be cancelled.</param>
        [HttpPost]
        [Route("api/device-types/cancel-install-dtd/{sessionId}")]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "If a given sessionId folder does not exist")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "If a given sessionId is in the process of installation")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize(PermissionTypes.DeviceTypeDefinition, FunctionPermissions.Update)]
        public IActionResult CancelInstallDeviceTypeZipFileAsync([FromRoute(Name = "sessionId")] string sessionId)
        {
            // Cancelling runs synchronously despite the Async suffix on the action name. Errors
            // such as an unknown session or one still installing come from the service.
            DeviceTypesService.CancelInstallDtd(sessionId);
            return Ok();
        }

        /// <summary>
        /// Returns the list of unique supported models for different device types
        /// </summary>
        /// <returns>List of unique supported models</returns>
        [HttpPost]
        [Route("api/device-types/get-models")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<string>), Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "If a given device type does not exist")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize(PermissionTypes.DeviceTypeDefinition, FunctionPermissions.Update)]
        public IActionResult GetSupportedModels([FromBody]IEnumerable<int> deviceTypeIds)
        {
            // The service gets the ids exactly as bound from the body and returns the list of
            // models. Although this is a POST, it needs Enrollments update permission rather than
            // the read access used by the other lookups.
            var result = CertifiedDevicesService.GetSupportedModels(deviceTypeIds);
            return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, result);
        }
    }
}
