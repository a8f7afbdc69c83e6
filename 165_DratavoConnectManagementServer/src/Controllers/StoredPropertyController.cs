/*
 * Exposes the stored-property (custom attribute) HTTP API: create, update and delete definitions,
 * paged listing, CSV export, dependency lookups, calculated-property counts, bulk CSV import of
 * values and definitions at device-type and device-group level, and upsert or delete of
 * device-group values. Each action gathers its inputs from the request, the caller's TokenUser and
 * the base controller's DatabaseContext, then hands the work to one of three injected services.
 * The controller itself keeps no per-request state beyond those service references. The bulk
 * imports validate the uploaded file before opening it, and report a validation failure inside a
 * 200 response body rather than as an error status.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.Services.Configuration;
using Dratavo.Connect.ManagementServer.Services.StoredProperties;
using Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;
using Serilog;
using System.Reflection;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    /// <summary>
    /// Thin routing layer. Every action that touches stored data passes the inherited
    /// DatabaseContext into a service call, so the services never read it from the controller
    /// themselves. Authorization is declared per action through ConnectAuthorize. Most actions
    /// require a CustomAttributes permission, but the value-import and device-group value endpoints
    /// require Groups Update instead.
    /// </summary>
    public class StoredPropertyController : BaseApiController
    {
        /// <summary>
        /// Serilog's ForContext(Type) tags events from this logger with the declaring class as
        /// their source context. Resolving the type by reflection keeps the static initializer free
        /// of a hard-coded class name.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Handles definitions, listing, export, dependency lookup, CSV validation and the four
        /// bulk imports.
        /// </summary>
        private IStoredPropertyService _storedPropertyService;
        /// <summary>
        /// Only the dependent-properties and remaining-calculated-properties endpoints use this
        /// service.
        /// </summary>
        private IStoredPropertyExpressionService _storedPropertyExpressionService;
        /// <summary>
        /// Used by the two device-group value endpoints at the end of the class, for upsert and for
        /// delete plus readback.
        /// </summary>
        private IStoredPropertyDeviceGroupValueService _storedPropertyDeviceGroupValueService;

        public StoredPropertyController(IStoredPropertyService StoredPropertyService, IStoredPropertyExpressionService StoredPropertyExpressionService,
            IStoredPropertyDeviceGroupValueService storedPropertyDeviceGroupValueService)
        {
            // The constructor parameters are assigned unchanged. No null check is made here, so a
            // missing registration would only show up when an action first calls into that
            // service.
            _storedPropertyService = StoredPropertyService;
            _storedPropertyExpressionService = StoredPropertyExpressionService;
            _storedPropertyDeviceGroupValueService = storedPropertyDeviceGroupValueService;
        }

        /// <summary>
        /// Add new stored property
        /// </summary>
        /// <param name="storedPropertyView"></param>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            null, Description = "Invalid storedPropertyView",
            Type = typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
            null, Description = "Internal system errors.",
            Type = typeof(ErrorView))]
        [Route("api/stored-property/add-stored-property"), HttpPost]
        [ConnectAuthorize(PermissionTypes.CustomAttributes, FunctionPermissions.Create)]
        public async Task<IActionResult> AddStoredPropertyAsync([FromBody] StoredPropertyView storedPropertyView)
        {
            // The acting user comes from the token, not the request body, so the service records
            // the authenticated caller whatever the view contains.
            var userId = TokenUser.UserId;
            // Any validation or persistence failure surfaces as an exception from the service.
            // Ok() is reached only when the call completes normally.
            await _storedPropertyService.AddStoredPropertyAsync(DatabaseContext, storedPropertyView, userId);
            return Ok();
        }

        /// <summary>
        /// Update stored property
        /// </summary>
        /// <param name="storedPropertyView"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound,
            null, Description = "Invalid device type or stored property Id",
            Type = typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            null, Description = "Invalid storedPropertyView",
            Type = typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
            null, Description = "Internal system errors.",
            Type = typeof(ErrorView))]
        [Route("api/stored-property/update-stored-property"), HttpPut]
        [ConnectAuthorize(PermissionTypes.CustomAttributes, FunctionPermissions.Update)]
        public async Task<IActionResult> UpdateStoredPropertyAsync([FromBody] StoredPropertyView storedPropertyView, [FromQuery] int id)
        {
            // The id arrives in the query string while the new contents arrive in the body. The
            // service receives both and decides how to match them.
            var userId = TokenUser.UserId;
            await _storedPropertyService.UpdateStoredPropertyAsync(DatabaseContext, storedPropertyView, id, userId);
            return Ok();
        }

        /// <summary>
        /// Delete stored properties
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            null, Description = "Invalid stored property Id",
            Type = typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
            null, Description = "Internal system errors.",
            Type = typeof(ErrorView))]
        [Route("api/stored-property/delete-stored-property"), HttpDelete]
        [ConnectAuthorize(PermissionTypes.CustomAttributes, FunctionPermissions.Delete)]
        public async Task<IActionResult> DeleteStoredPropertiesAsync([FromBody] List<int> ids)
        {
            // The ids are read from the body of a DELETE request and forwarded unchanged. No user
            // id is passed here, unlike add and update.
            await _storedPropertyService.DeleteStoredPropertyByIdsAsync(DatabaseContext, ids);
            return Ok();
        }

        /// <summary>
        /// Get list stored properties
        /// </summary>
        /// <param name="type"></param>
        /// <param name="deviceTypeIdList"></param>
        /// <param name="sortProperty"></param>
        /// <param name="query"></param>
        /// <param name="sortAsc"></param>
        /// <param name="skip"></param>
        /// <param name="take"></param>
        /// <param name="returnInherited"> If True, return all properties of device type + all inherited properties.</param>
        /// <param name="returnIntersection">If True along with 'returnInherited', return all common properties between specified device types <see cref="deviceTypeIdList"/>.</param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.CustomAttributes, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<StoredPropertyView>), Description = "On success, return list of stored properties")]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
            null, Description = "Internal system errors.",
            Type = typeof(ErrorView))]
        [Route("api/stored-property/display-stored-property"), HttpGet]
        public async Task<IActionResult> GetAllStoredPropertiesAsync([FromQuery] StoredPropertyTypeEnum type = StoredPropertyTypeEnum.All,
            [FromQuery] List<int> deviceTypeIdList = null, [FromQuery] string sortProperty = null, [FromQuery] string query = null,
            [FromQuery] bool sortAsc = true, [FromQuery] int skip = 0, [FromQuery] int take = 100, [FromQuery] bool returnInherited = false,
            [FromQuery] bool returnIntersection = false)
        {
            // Every filter, sort and paging value is forwarded as received. The defaults are type
            // All, skip 0, take 100, ascending sort, and no inheritance or intersection.
            // ConfigureAwait(false) is harmless here because ASP.NET Core has no synchronization
            // context, so using Request and Response afterwards is unaffected.
            var storedPropertyViews = await _storedPropertyService.GetAllStoredPropertiesAsync(DatabaseContext,
                            deviceTypeIdList,
                            sortProperty,
                            query,
                            type,
                            sortAsc,
                            skip,
                            take,
                            returnInherited,
                            returnIntersection).ConfigureAwait(false);
            // Only the Items page goes into the body. The overall match count, which is needed for
            // paging controls, travels separately in a header.
            var result = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK,
                storedPropertyViews.Items);
            // Adding the header after the result object is built still works, because the result
            // has not been executed yet and nothing has been written to the response. A client
            // reads total-count to know how many items exist beyond the skip and take window it
            // received.
            Response.Headers.Add("total-count", storedPropertyViews.TotalCount.ToString());
            return result;
        }

        /// <summary>
        /// Export customAttribute with type are device type
        /// </summary>
        /// <param name="sortProperty"></param>
        /// <param name="query"></param>
        /// <param name="sortAsc"></param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.CustomAttributes, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(HttpResponseMessage), Description = "On success, returns the CSV file")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(string), Description = "Incorrect Search Filter")]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
            null, Description = "Internal system errors.",
            Type = typeof(ErrorView))]
        [Route("api/stored-property/export-device-type"), HttpGet]
        public async Task<IActionResult> ExportStoredPropertiesDeviceType([FromQuery] string sortProperty = null,
            [FromQuery] string query = null, [FromQuery] bool sortAsc = true)
        {
            // The lambda is not run inside this action. It is handed to FileStreamCallbackResult,
            // which receives the output stream and invokes the callback later. The captured
            // DatabaseContext and service are therefore used at that later point, and the CSV is
            // produced as the response is written rather than built up in memory first.
            return new FileStreamCallbackResult("text/csv", "Custom-attribute-device-property.csv", async stream =>
            {
                // await using disposes the writer when the callback ends. Disposing flushes any
                // buffered text to the response stream, so removing it could truncate the file.
                await using var writer = new StreamWriter(stream);
                // The export data is an async sequence, so rows are pulled one at a time as the
                // loop asks for them. The sorting and query filters are applied by the service.
                var customAttributeExportDatas = _storedPropertyService.GetStoredPropertyTypeExportData(DatabaseContext, sortProperty, query, sortAsc);
                // The flag is true for the first WriteLineAsync call only. If the sequence yields
                // no rows the loop body never runs and the file is empty, with no header line
                // either.
                var isHeader = true;

                await foreach (var customAttributeExportData in customAttributeExportDatas)
                {
                    await CSVStreamBuilder.WriteLineAsync(writer, customAttributeExportData, isHeader);
                    // Cleared after the first row, so every later call passes false.
                    isHeader = false;
                }
            });
        }

        /// <summary>
        /// Export customAttribute with type are device group
        /// </summary>
        /// <param name="sortProperty"></param>
        /// <param name="query"></param>
        /// <param name="sortAsc"></param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.CustomAttributes, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(HttpResponseMessage), Description = "On success, returns the CSV file")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(string), Description = "Incorrect Search Filter")]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
            null, Description = "Internal system errors.",
            Type = typeof(ErrorView))]
        [Route("api/stored-property/export-group"), HttpGet]
        public async Task<IActionResult> ExportStoredPropertiesGroup([FromQuery] string sortProperty = null,
            [FromQuery] string query = null, [FromQuery] bool sortAsc = true)
        {
            // Mirrors the device-type export, but reads group-level data and uses a different
            // download filename. The callback likewise runs only when the result is executed.
            return new FileStreamCallbackResult("text/csv", "Custom-attribute-group-property.csv", async stream =>
            {
                // Disposing the writer at the end of the callback flushes the remaining buffered
                // CSV text.
                await using var writer = new StreamWriter(stream);
                // Group rows come from a separate service method but are consumed the same way,
                // one item per loop step.
                var customAttributeExportDatas = _storedPropertyService.GetStoredPropertyGroupExportData(DatabaseContext, sortProperty, query, sortAsc);
                // True only for the first written row. An empty sequence writes nothing at all.
                var isHeader = true;

                await foreach (var customAttributeExportData in customAttributeExportDatas)
                {
                    await CSVStreamBuilder.WriteLineAsync(writer, customAttributeExportData, isHeader);
                    isHeader = false;
                }
            });
        }

        /// <summary>
        /// Get all dependencies of a stored property
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="isDelete"></param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.CustomAttributes, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.NotFound,
            null, Description = "Invalid stored property id",
            Type = typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.OK, typeof(EntityDependencyView), Description = "On success, return a EntityDependencyView")]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
            null, Description = "Internal system errors.",
            Type = typeof(ErrorView))]
        [Route("api/stored-property/get-all-dependencies"), HttpPost]
        public async Task<IActionResult> GetAllRulesActionConfigurationsDeviceByStoredPropertyIdsAsync([FromBody] List<int> ids, [FromQuery] bool isDelete = false)
        {
            // The id list and isDelete flag come from the request, and the final argument is a
            // fixed value not exposed to callers. The service's EntityDependencyView is returned
            // as is, wrapped in a 200 response.
            var entityDependencyView = await _storedPropertyService.GetAllDependenciesAsync(DatabaseContext, ids, isDelete, 10);
            return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, entityDependencyView);
        }

        /// <summary>
        /// Get dependent properties
        /// </summary>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.CustomAttributes, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<PropertyDependencyView>), Description = "On success, return a EntityDependencyView")]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
            null, Description = "Internal system errors.",
            Type = typeof(ErrorView))]
        [Route("api/stored-property/dependent-properties"), HttpGet]
        public IActionResult GetDependentProperties()
        {
            // The service is called with null, not with anything from the request, which is why
            // this GET takes no parameters.
            return Ok(_storedPropertyExpressionService.GetDependentProperties(null));
        }

        /// <summary>
        /// Get number of calculated properties
        /// </summary>
        /// <param name="deviceTypeIds"></param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.CustomAttributes, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(int), Description = "On success, return a number of remaining calculated properties.")]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            null, Description = "List of device types is empty",
            Type = typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
            null, Description = "Internal system errors.",
            Type = typeof(ErrorView))]
        [Route("api/stored-property/remaining-number-of-calculated-properties"), HttpGet]
        public IActionResult GetRemainingNumberOfCalculatedProperties([FromQuery] int[] deviceTypeIds)
        {
            // A missing parameter and an empty array are treated alike. Both throw before the
            // service is reached, with the NullInput code naming deviceTypeIds. For example, a
            // request with no deviceTypeIds values fails here, and one with deviceTypeIds=5
            // proceeds.
            if (deviceTypeIds is null || deviceTypeIds.Length < 1)
            {
                throw new InvalidArgumentException(ErrorCode.NullInput, "deviceTypeIds");
            }
            // The count returned by the service is sent back directly as the body of a 200
            // response.
            return Ok(_storedPropertyExpressionService.GetRemainingNumberOfCalculatedProperties(deviceTypeIds));
        }

        /// <summary>
        /// Import bulk stored property values with type device type
        /// </summary>
        /// <param name="file"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(BulkImportStoredPropertiesResponseOfFailedImportPropertyValuesRow), Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            null, Description = "Invalid file with stored property values",
            Type = typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
            null, Description = "Internal system errors.",
            Type = typeof(ErrorView))]
        [Route("api/stored-property/bulk-import-values"), HttpPost]
        [ConnectAuthorize(PermissionTypes.Groups, FunctionPermissions.Update)]
        public async Task<IActionResult> BulkImportStoredPropertyDeviceTypeLevelValuesAsync(IFormFile file, CancellationToken cancellationToken)
        {
            // Validation runs before the file is opened. On failure the endpoint still answers
            // 200, with Success false and the validator's description, so clients must inspect
            // Success rather than rely on the status code.
            if (!_storedPropertyService.ValidateCsvFileGeneric(file, out var validationErrorDescription))
            {
                // The failure body uses the same generic response type as a real import at this
                // level, so clients parse one shape either way.
                var apiFailResponse = new BulkImportStoredPropertiesResponse<FailedImportTypeLevelPropertyValuesRow>
                {
                    Success = false,
                    CsvErrorDescription = validationErrorDescription
                };
                return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, apiFailResponse);
            }

            var userId = TokenUser.UserId;
            // using disposes the reader, and with it the upload stream, only after the awaited
            // import below has finished reading it.
            using var csvStreamReader = new StreamReader(file.OpenReadStream());
            // Unlike the other three imports, this call receives no DatabaseContext. The
            // CancellationToken parameter is bound by ASP.NET Core to the request-aborted token,
            // so a dropped connection can stop the import.
            var response = await _storedPropertyService.BulkImportDeviceTypeLevelValuesAsync(csvStreamReader, userId, cancellationToken);
            return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, response);
        }

        /// <summary>
        /// Import bulk stored property values with type device group
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(BulkImportStoredPropertiesResponseOfFailedImportGroupLevelPropertyValuesRow), Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            null, Description = "Invalid file with stored property values",
            Type = typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
            null, Description = "Internal system errors.",
            Type = typeof(ErrorView))]
        [Route("api/stored-property/bulk-import-group-values"), HttpPost]
        [ConnectAuthorize(PermissionTypes.Groups, FunctionPermissions.Update)]
        [ConnectAuthorize(PermissionTypes.Groups, FunctionPermissions.Update)]
        public async Task<IActionResult> BulkImportStoredPropertyGroupLevelValuesAsync(IFormFile file, CancellationToken cancellationToken)
        {
            // This follows the same validate-then-import sequence as the device-type value import.
            // A rejected file produces a 200 response containing Success false and the error
            // description.
            if (!_storedPropertyService.ValidateCsvFileGeneric(file, out var validationErrorDescription))
            {
                // The failure response is typed with the group-level failed-row type, which keeps
                // it consistent with what the group import itself returns.
                var apiFailResponse = new BulkImportStoredPropertiesResponse<FailedImportGroupLevelPropertyValuesRow>
                {
                    Success = false,
                    CsvErrorDescription = validationErrorDescription
                };
                return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, apiFailResponse);
            }

            var userId = TokenUser.UserId;
            // The reader is disposed after the import completes, which closes the uploaded file
            // stream.
            using var csvStreamReader = new StreamReader(file.OpenReadStream());
            // This import passes DatabaseContext along with the reader, the user id and the
            // request's cancellation token.
            var response = await _storedPropertyService.BulkImportDeviceGroupLevelValuesAsync(DatabaseContext, csvStreamReader,
                userId, cancellationToken);

            return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, response);
        }

        /// <summary>
        /// Import bulk stored property definition with type device type
        /// </summary>
        /// <param name="file"></param>
        /// <param name="deleteAll"></param>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(BulkImportStoredPropertiesResponseOfFailedImportPropertyDefinitionsTypeLevelRow), Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            null, Description = "Invalid file with stored property definitions",
            Type = typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
            null, Description = "Internal system errors.",
            Type = typeof(ErrorView))]
        [Route("api/stored-property/bulk-import-definitions-device-type"), HttpPost]
        [ConnectAuthorize(PermissionTypes.CustomAttributes, FunctionPermissions.Update)]
        public async Task<IActionResult> BulkImportStoredPropertyDefinitionsDeviceTypeLevelAsync(IFormFile file, bool deleteAll = false)
        {
            // Here the request-aborted token is read from HttpContext directly rather than bound
            // as an action parameter. It is the same token either way.
            var token = HttpContext.RequestAborted;
            // A file that fails validation is never opened, and the deleteAll flag is ignored on
            // that path.
            if (!_storedPropertyService.ValidateCsvFileGeneric(file, out var validationErrorDescription))
            {
                var apiFailResponse =
                    new BulkImportStoredPropertiesResponse<FailedImportPropertyDefinitionsTypeLevelRow>
                    {
                        Success = false,
                        CsvErrorDescription = validationErrorDescription
                    };
                return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, apiFailResponse);
            }

            var userId = TokenUser.UserId;
            // The upload stream stays open until the awaited import returns, and then the using
            // declaration disposes it.
            using var csvStreamReader = new StreamReader(file.OpenReadStream());
            // deleteAll is forwarded to the service unchanged. What it removes is decided there,
            // not in this controller.
            var response = await _storedPropertyService.BulkImportDefinitionsDeviceTypeAsync(DatabaseContext, csvStreamReader,
                userId, deleteAll, token);

            return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, response);
        }

        /// <summary>
        /// Import bulk stored property definition with type device group
        /// </summary>
        /// <param name="file"></param>
        /// <param name="deleteAll"></param>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(BulkImportStoredPropertiesResponseOfFailedImportPropertyDefinitionsGroupLevelRow), Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            null, Description = "Invalid file with stored property definitions",
            Type = typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
            null, Description = "Internal system errors.",
            Type = typeof(ErrorView))]
        [Route("api/stored-property/bulk-import-definitions-device-group"), HttpPost]
        [ConnectAuthorize(PermissionTypes.CustomAttributes, FunctionPermissions.Update)]
        public async Task<IActionResult> BulkImportStoredPropertyDefinitionsDeviceGroupLevelAsync(IFormFile file, bool deleteAll = false)
        {
            // This action takes the token from HttpContext.RequestAborted, the same way the
            // device-type definition import does.
            var token = HttpContext.RequestAborted;
            // Invalid files are answered with a 200 response marked Success false, before any
            // reading or deletion can happen.
            if (!_storedPropertyService.ValidateCsvFileGeneric(file, out var validationErrorDescription))
            {
                var apiFailResponse =
                    new BulkImportStoredPropertiesResponse<FailedImportPropertyDefinitionsGroupLevelRow>
                    {
                        Success = false,
                        CsvErrorDescription = validationErrorDescription
                    };
                return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, apiFailResponse);
            }

            var userId = TokenUser.UserId;
            // The reader is disposed only after the awaited import has finished.
            using var csvStreamReader = new StreamReader(file.OpenReadStream());
            // Group-level definitions go to their own service method, along with the caller's id,
            // the deleteAll flag and the cancellation token.
            var response = await _storedPropertyService.BulkImportDefinitionsDeviceGroupAsync(DatabaseContext, csvStreamReader,
                userId, deleteAll, token);

            return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, response);
        }

        /// <summary>
        /// Adds or updates device group stored property values.
        /// </summary>
        /// <param name="values">The values to upsert.</param>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(void), Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            null, Description = "Invalid values",
            Type = typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/stored-property/device-group-values"), HttpPost]
        [ConnectAuthorize(PermissionTypes.Groups, FunctionPermissions.Update)]
        public async Task<IActionResult> UpsertDeviceGroupValuesAsync([FromBody] IReadOnlyList<StoredPropertyDeviceGroupValueView> values)
        {
            // The third argument is fixed to false and not taken from the request. Errors surface
            // as exceptions from the service, so Ok() means the upsert call completed.
            await _storedPropertyDeviceGroupValueService.UpsertDeviceGroupValuesAsync(DatabaseContext, values, false);
            return Ok();
        }

        /// <summary>
        /// Delete bulk device group stored property values.
        /// </summary>
        /// <param name="ids">List of entities to delete.</param>
        /// <returns>Response containing deleted entities and failed entities not deleted.</returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IReadOnlyList<StoredPropertyDeviceGroupValueDetailsView>), Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            null, Description = "Invalid values",
            Type = typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/stored-property/device-group-values"), HttpDelete]
        [ConnectAuthorize(PermissionTypes.Groups, FunctionPermissions.Update)]
        public async Task<IActionResult> DeleteDeviceGroupValuesAsync([FromBody] IReadOnlyList<StoredPropertyDeviceGroupView> ids)
        {
            // The delete has to finish before the cached lookup below runs, so that the returned
            // values reflect what the service recorded while deleting these ids.
            await _storedPropertyDeviceGroupValueService.DeleteGroupValuesAsync(DatabaseContext, ids);
            // The body comes from the service's cached values for the same id list, not from the
            // database. The result therefore depends on what the delete step left in that cache.
            return Ok(_storedPropertyDeviceGroupValueService.GetCachedPropertyDeviceGroupValues(ids));
        }
    }
}
