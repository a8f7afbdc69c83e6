/*
 * Serves HTTP endpoints that create, update, delete, list and fetch CA templates, and that test a
 * template's connection. Each endpoint hands its input and the request's DatabaseContext to the
 * injected ICATemplateService and turns the result into a response. The create, update and
 * test-connection endpoints also pass the caller's user id from TokenUser; the other endpoints do
 * not. The list endpoint returns one page of items and puts the total in a header. Fetch-by-id
 * serializes its result by hand so that a custom converter shapes the JSON. Every endpoint
 * requires the CATemplatesModify permission; the test endpoints ask for the Create function.
 */
using System.Collections.Generic;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services.Certificate;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Certificates;
using Dratavo.Connect.ManagementServer.WebEntities.Certificates.Converters;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    /// <summary>
    /// The controller keeps no state of its own beyond the injected service, so every request is
    /// handled only from its arguments and the shared context.
    /// </summary>
    public class CATemplateController : BaseApiController
    {
        /// <summary>
        /// Set once in the constructor and never replaced, so every action uses the same service
        /// instance.
        /// </summary>
        private ICATemplateService CATemplateService { get; }

        public CATemplateController(ICATemplateService caTemplateService)
        {
            CATemplateService = caTemplateService;
        }

        /// <summary>
        /// Api to create CATemplate
        /// </summary>        
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "CA Template name is null or authority type is invalid or JSON is invalid")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/ca-template/create-template")]
        [HttpPost]
        [ConnectAuthorize(PermissionTypes.CATemplatesModify, FunctionPermissions.Create)]
        public async Task<IActionResult> CreateCATemplateAsync([FromBody] CATemplateView caTemplateView)
        {
            // The acting user comes from the authenticated token, not from the request body.
            var currentUserId = TokenUser.UserId;
            await CATemplateService.CreateCATemplateAsync(DatabaseContext, caTemplateView, currentUserId);
            // Nothing is caught here, so any exception from the service escapes this method and no
            // OK is sent; the annotations above list 400 and 500 for those cases.
            return Ok();
        }

        /// <summary>
        /// Api to update CATemplate
        /// </summary>        
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "CA Template id is not found in db or name is null or authority type is invalid or JSON is invalid")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/ca-template/update-template")]
        [HttpPut]
        [ConnectAuthorize(PermissionTypes.CATemplatesModify, FunctionPermissions.Update)]
        public async Task<IActionResult> UpdateCATemplateAsync([FromBody] CATemplateView caTemplateView, [FromQuery] int caTemplateId)
        {
            var currentUserId = TokenUser.UserId;
            // The query id picks the stored template and the body supplies its new values; both
            // reach the service unchanged, together with the user id.
            await CATemplateService.UpdateCATemplateAsync(DatabaseContext, caTemplateView, caTemplateId, currentUserId);
            return Ok();
        }

        /// <summary>
        /// Api to delete CATemplate
        /// </summary>        
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "CA Template id is not found in db ")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/ca-template/delete-template")]
        [HttpDelete]
        [ConnectAuthorize(PermissionTypes.CATemplatesModify, FunctionPermissions.Delete)]
        public async Task<IActionResult> DeleteCATemplatesAsync([FromBody] int[] caTemplateIds)
        {
            // The whole id array goes to the service in one call, with no user id. What happens
            // for an empty array, or ids that are not found, is decided by the service.
            await CATemplateService.DeleteCATemplatesAsync(DatabaseContext, caTemplateIds);
            return Ok();
        }

        /// <summary>
        /// Api to fetch all CA Templates
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<CATemplateView>), Description = "On success, return list of CA templates")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/ca-template/fetch-all-templates")]
        [HttpGet]
        [ConnectAuthorize(PermissionTypes.CATemplatesModify, FunctionPermissions.Read)]
        public IActionResult GetCertificateAuthorityTemplates([FromQuery] string sortProperty = null, [FromQuery] bool sortAsc = true, [FromQuery] int skip = 0, [FromQuery] int take = 100)
        {
            // With no query values, no sort property is set, the order is ascending, skip is 0 and
            // take is 100. For example, skip=200 and take=100 asks for the third page of 100.
            var caTemplates = CATemplateService.GetCertificateAuthorityTemplates(DatabaseContext, sortProperty, sortAsc, skip, take);
            var response = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, caTemplates.Items);

            // The header is added after the response object is built but before it is returned.
            // This still works because the body is written only after the action returns.
            // TotalCount comes from the paged result, separately from the Items sent in the body.
            Response.Headers.Add("total-count", caTemplates.TotalCount.ToString());
            return response;
        }

        /// <summary>
        /// Api to fetch CA template by id
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(CATemplateView), Description = "On success, returns the CA template")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "CA Template id is not found in db ")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/ca-template/fetch-template-by-id")]
        [HttpGet]
        [ConnectAuthorize(PermissionTypes.CATemplatesModify, FunctionPermissions.Read)]
        public async Task<IActionResult> GetCATemplateByIdAsync([FromQuery] int caTemplateId)
        {
            var caTemplate = await CATemplateService.GetCATemplateByIdAsync(DatabaseContext, caTemplateId);
            // A new options object is built and the CATemplateViewJsonConverter is added to it, so
            // the JSON shape comes from that converter and not from the framework's default output
            // formatter.
            var settings = JsonSerializerUtilities.CreateDefaultOptions();
            settings.Converters.Add(new CATemplateViewJsonConverter());
            var response = JsonSerializer.Serialize(caTemplate, settings);
            // The serialized string is returned as application/json content, so no further
            // formatting is applied to it.
            return Content(response, "application/json");
        }

        /// <summary>
        /// Api to test CA Template connection
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(bool), Description = "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "CA Template name is null or authority type is invalid or JSON is invalid or fail to connect CA with configuration")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/ca-template/test-connect")]
        [HttpPost]
        [ConnectAuthorize(PermissionTypes.CATemplatesModify, FunctionPermissions.Create)]
        public async Task<IActionResult> TestConnection([FromBody] CATemplateView caTemplateView)
        {
            var currentUserId = TokenUser.UserId;
            // The test result is sent in a 200 body. The annotations describe it as a bool;
            // failures to connect are listed as 400 errors.
            var validate = await CATemplateService.TestConnectionAsync(DatabaseContext, caTemplateView, currentUserId);
            return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, validate);
        }

        /// <summary>
        /// Api to test CA Template connection
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(bool), Description = "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "CA Template name is null or fail to connect CA with configuration")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/ca-template/test-connect-by-id")]
        [HttpPost]
        [ConnectAuthorize(PermissionTypes.CATemplatesModify, FunctionPermissions.Create)]
        public async Task<IActionResult> TestConnectionByCaTemplateId([FromQuery] int caTemplateId)
        {
            // Unlike TestConnection, only the stored template id is used here, and no user id is
            // passed. ConfigureAwait(false) makes no difference here, because ASP.NET Core has no
            // synchronization context.
            var validate = await CATemplateService.TestConnectionById(DatabaseContext, caTemplateId).ConfigureAwait(false);
           
            return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, validate);
        }
    }
}
