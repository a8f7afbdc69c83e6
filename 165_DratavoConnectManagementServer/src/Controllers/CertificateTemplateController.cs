/*
 * Exposes HTTP endpoints for certificate templates and device certificates, each a thin
 * pass-through to an injected service. Every action reads its ids, paging and sort options from
 * the route, query string or body and passes them on, together with the shared DatabaseContext
 * from BaseApiController. Actions that change data also pass the caller's user id from TokenUser.
 * The two paged listings return only the page's items in the body and send the overall count in a
 * "total-count" response header. Every action carries a ConnectAuthorize attribute naming the
 * permission types and function permissions the endpoint requires.
 */
using System.Net;

using Asp.Versioning;

using Microsoft.AspNetCore.Mvc;

using NSwag.Annotations;

using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services.Certificate;
using Dratavo.Connect.ManagementServer.Services.Certificate.Renewal;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Certificates;

namespace Dratavo.Connect.ManagementServer.Controllers;

/// <summary>
/// Takes four services through its primary constructor and routes each endpoint to one of them:
/// template CRUD and lookups go to the template service, listing and deleting device certificates
/// to the management service, generation to the action-firing service and renewal to the renewal
/// service.
/// </summary>
public class CertificateTemplateController (ICertificateTemplateService certificateTemplateService, ICertificateManagementService certificateManagementService, ICertificateActionFiringService certificateActionFiringService,
    IDeviceCertificateRenewalService deviceCertificateRenewalService) : BaseApiController {
    /// <summary>
    /// The primary constructor parameters are copied once into get-only properties, so each service
    /// instance is fixed for the controller's lifetime and actions never reassign it.
    /// </summary>
    private ICertificateTemplateService CertificateTemplateService { get; } = certificateTemplateService;
    private ICertificateManagementService CertificateManagementService { get; } = certificateManagementService;
    private ICertificateActionFiringService CertificateActionFiringService { get; } = certificateActionFiringService;
    private IDeviceCertificateRenewalService DeviceCertificateRenewalService { get; } = deviceCertificateRenewalService;

    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Certificate template name or subject name is empty or CA template Id is invalid")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/cert-template")]
    [HttpPost]
    [ConnectAuthorize(PermissionTypes.CATemplatesModify, FunctionPermissions.Create)]
    public async Task<IActionResult> CreateCertificateTemplateAsync ([FromBody] CertificateTemplateView certTemplateView) {
        // The id of the authenticated caller comes from the token, not from the request body, so a
        // client cannot create a template on another user's behalf through the view.
        int loggedInUserId = TokenUser.UserId;

        await CertificateTemplateService.CreateCertificateTemplateAsync(DatabaseContext, certTemplateView, loggedInUserId);

        return Ok();
    }

    [SwaggerResponse(HttpStatusCode.OK, typeof(IList<CertificateTemplateView>), Description = "On success, return the list of CertificateTemplateView")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/cert-template")]
    [HttpGet]
    [ConnectAuthorize(PermissionTypes.CATemplatesModify, FunctionPermissions.Read, PermissionTypes.DeviceCertificates, FunctionPermissions.Read)]
    public IActionResult GetCertificateTemplates ([FromQuery] string? sortProperty = null, [FromQuery] bool sortAsc = true, [FromQuery] int skip = 0, [FromQuery] int take = 100) {
        // sortProperty, sortAsc, skip and take are passed through unchanged; with no query
        // parameters the service receives null, true, 0 and 100.
        PaginatedItems<CertificateTemplateView> certificateTemplates = CertificateTemplateService.GetCertificateTemplates(DatabaseContext, sortProperty, sortAsc, skip, take);
        // The body carries only Items, the current page, and not the PaginatedItems wrapper.
        ObjectResult response = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, certificateTemplates.Items);
        // The full count travels here because the body is a bare list; a client can compare it
        // with skip plus take, e.g. a count of 250 with skip 200 and take 100 means no further
        // page follows.
        Response.Headers.Add("total-count", certificateTemplates.TotalCount.ToString());
        return response;
    }

    [SwaggerResponse(HttpStatusCode.OK, typeof(IList<CertificateTemplateView>), Description = "On success, return list of CertificateTemplateView")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Certificate template id(s) not found in db ")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/cert-template/get-cert-template-by-ids")]
    [HttpGet]
    [ConnectAuthorize(PermissionTypes.CATemplatesModify, FunctionPermissions.Read, PermissionTypes.DeviceCertificates, FunctionPermissions.Read)]
    public async Task<IActionResult> GetCertificateTemplateByIds ([FromQuery] int[] certTemplateIds) {
        // The array binds from repeated query keys, e.g. ?certTemplateIds=3&certTemplateIds=7
        // gives [3, 7]; with no keys the service receives an empty array.
        IEnumerable<CertificateTemplateView> certificateTemplates = await CertificateTemplateService.GetCertificateTemplateByIdsAsync(DatabaseContext, certTemplateIds);

        return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, certificateTemplates);
    }

    [SwaggerResponse(HttpStatusCode.OK, typeof(IList<CertificateTemplateView>), Description = "On success, return list of CertificateTemplateView")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "No certificates found for categories")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/cert-template/get-cert-template-by-deviceType")]
    [HttpGet]
    [ConnectAuthorize(PermissionTypes.CATemplatesModify, FunctionPermissions.Read, PermissionTypes.DeviceCertificates, FunctionPermissions.Read)]
    public async Task<IActionResult> GetCertificateTemplateForDeviceTypesAsync ([FromQuery] int[] deviceTypeIds) {
        // Device type ids bind the same way as repeated query keys, and the service's result is
        // returned as is.
        IEnumerable<CertificateTemplateView> certificateTemplates = await CertificateTemplateService.GetCertificateTemplatesForDeviceTypesAsync(DatabaseContext, deviceTypeIds);

        return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, certificateTemplates);
    }

    [SwaggerResponse(HttpStatusCode.OK, typeof(IList<CertificateTemplateView>), Description = "On success, return list of CertificateTemplateView")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "No certificates found for categories")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/cert-template/get-cert-template-by-device")]
    [HttpGet]
    [ConnectAuthorize(PermissionTypes.CATemplatesModify, FunctionPermissions.Read, PermissionTypes.DeviceCertificates, FunctionPermissions.Read)]
    public async Task<IActionResult> GetCertificateTemplateForDevicesAsync ([FromQuery] int[] deviceIds) {
        // Uses device ids rather than device type ids, so the service must resolve each device
        // itself before it can pick templates.
        IEnumerable<CertificateTemplateView> certificateTemplates = await CertificateTemplateService.GetCertificateTemplatesForDevicesAsync(DatabaseContext, deviceIds);

        return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, certificateTemplates);
    }

    [SwaggerResponse(HttpStatusCode.OK, typeof(IList<CertificateCategory>), Description = "On success, return list of CertificateCategory")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "No certificate categories found for device type(s)")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/cert-template/get-cert-categories-by-deviceTypes")]
    [HttpGet]
    [ConnectAuthorize(PermissionTypes.CATemplatesModify, FunctionPermissions.Read, PermissionTypes.DeviceCertificates, FunctionPermissions.Read)]
    public async Task<IActionResult> GetCertificateCategoriesForDeviceTypesAsync ([FromQuery] int[] deviceTypeIds) {
        // Unlike the per-device variant below, this call is synchronous and receives no
        // DatabaseContext, only the ids, so its categories are worked out without the database.
        IEnumerable<CertificateCategory> certificateCategories = CertificateTemplateService.GetCertificateCategoriesForDeviceTypes(deviceTypeIds);

        return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, certificateCategories);
    }

    [SwaggerResponse(HttpStatusCode.OK, typeof(IList<CertificateCategory>), Description = "On success, return list of CertificateCategory")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "No certificate categories found for device(s)")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/cert-template/get-cert-categories-by-devices")]
    [HttpGet]
    [ConnectAuthorize(PermissionTypes.CATemplatesModify, FunctionPermissions.Read, PermissionTypes.DeviceCertificates, FunctionPermissions.Read)]
    public async Task<IActionResult> GetCertificateCategoriesForDevicesAsync ([FromQuery] int[] deviceIds) {
        // Needs the DatabaseContext, because device ids must be looked up before categories can be
        // chosen.
        IEnumerable<CertificateCategory> certificateCategories = CertificateTemplateService.GetCertificateCategoriesForDevices(DatabaseContext, deviceIds);

        return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, certificateCategories);
    }

    [SwaggerResponse(HttpStatusCode.OK, typeof(IList<CertificateCategory>), Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Certificate template id is invalid or template name or subject name is empty or CA template Id is invalid")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/cert-template/{certTemplateId:int}")]
    [HttpPut]
    [ConnectAuthorize(PermissionTypes.CATemplatesModify, FunctionPermissions.Update)]
    public async Task<IActionResult> UpdateCertificateTemplateAsync ([FromRoute(Name = "certTemplateId")] int certTemplateId, [FromBody] CertificateTemplateView certTemplateView) {
        // The caller's id from the token is passed along with the route id, so the service gets
        // both which template to change and who changed it.
        int loggedInUserId = TokenUser.UserId;

        // The id comes from the route and is passed separately from the view; the int constraint
        // on the route means a non-numeric id matches no route and never reaches this action.
        await CertificateTemplateService.UpdateCertificateTemplateAsync(DatabaseContext, certTemplateView, certTemplateId, loggedInUserId);

        return Ok();
    }

    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Certificate template id is not found in db ")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/cert-template")]
    [HttpDelete]
    [ConnectAuthorize(PermissionTypes.CATemplatesModify, FunctionPermissions.Delete)]
    public async Task<IActionResult> DeleteCertificateTemplatesAsync ([FromBody] int[] certTemplateIds) {
        // The ids come from the request body, because a DELETE on the collection route has no
        // per-template route segment.
        int loggedInUserId = TokenUser.UserId;

        await CertificateTemplateService.DeleteCertificateTemplatesAsync(DatabaseContext, certTemplateIds, loggedInUserId);

        return Ok();
    }

    [SwaggerResponse(HttpStatusCode.OK, typeof(FileStoreView), Description = "On success, return OK")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Certificate template id is not found in db ")]
    [SwaggerResponse(HttpStatusCode.Forbidden, typeof(ErrorView), Description = "User does not have sufficient device action permissions to generate device certificates")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/cert-template/{certTemplateId:int}/generate-certificate")]
    [HttpPost]
    [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Read, PermissionTypes.DeviceCertificates, FunctionPermissions.Read)]
    public async Task<IActionResult> GenerateCertificateFromTemplateAsync ([FromRoute(Name = "certTemplateId")] int certTemplateId, [FromQuery] int deviceId) {
        // deviceId is a non-nullable int from the query, so a request without it binds to 0 and
        // that value is passed to the service.
        int loggedInUserId = TokenUser.UserId;

        // The action-firing service produces both the certificate and its private key for the
        // given device and template.
        GeneratedCertificate generatedCertificate = await CertificateActionFiringService.GenerateCertificateAsync(DatabaseContext, deviceId, certTemplateId, loggedInUserId);
        // The certificate file is always first and the key file second, so a client may rely on
        // this order when it reads the two-element list.
        var response = new List<FileStoreView> { generatedCertificate.CertificateFile.ToFileStoreView(), generatedCertificate.KeyFile.ToFileStoreView() };
        return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, response);
    }

    [SwaggerResponse(HttpStatusCode.OK, null, Description = "On success, return OK")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Certificate id is not found in db ")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Certificate is not supported for renew")]
    [SwaggerResponse(HttpStatusCode.Forbidden, typeof(ErrorView), Description = "User does not have sufficient device action permissions to generate device certificates")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/cert-template/renew-and-deploy-certificate/{certId:int}")]
    [HttpPost]
    [ConnectAuthorize(PermissionTypes.DeviceCertificates, FunctionPermissions.Update)]
    public async Task<IActionResult> RenewAndDeployCertificateAsync ([FromRoute(Name = "certId")] int certId, [FromQuery] bool deploy) {
        // Renewal is recorded against the logged-in user taken from the token.
        int loggedInUserId = TokenUser.UserId;
        // The renewal service works on a batch, so the single route id is wrapped in a one-element
        // list; deploy is passed through and defaults to false when the query omits it.
        await DeviceCertificateRenewalService.InvokeRenewAndDeployCertificatesFromUiAsync(DatabaseContext, new List<int> { certId }, deploy, loggedInUserId);
        return Ok();
    }

    /// <summary>
    /// Both device read and device certificate read permissions are listed on this listing.
    /// </summary>
    [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Read, PermissionTypes.DeviceCertificates, FunctionPermissions.Read)]
    [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<CertificateView>), Description = "On success, return list of device certificates")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/cert-template/display-device-certificates")]
    [HttpGet]
    public async Task<IActionResult> GetAllDeviceCertificates ([FromQuery] int? deviceId = null, [FromQuery] string? sortProperty = null,
        [FromQuery] bool sortAsc = true, [FromQuery] int skip = 0, [FromQuery] int take = 100, [FromQuery] bool? isDeleted = null) {
        // deviceId and isDeleted stay null when absent from the query, and the service receives
        // them as null.
        PaginatedItems<CertificateView> deviceCertificates = await CertificateManagementService.GetAllDeviceCertificatesAsync(DatabaseContext, deviceId, sortProperty, sortAsc, skip, take, isDeleted);

        // As in the template listing, only the page items go in the body and the overall count
        // follows in the header.
        ObjectResult response = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, deviceCertificates.Items);
        Response.Headers.Add("total-count", deviceCertificates.TotalCount.ToString());
        return response;
    }

    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid certificate id")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/cert-template/delete-device-certificate")]
    [HttpDelete]
    [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Delete)]
    public async Task<IActionResult> DeleteDeviceCertificatesAsync ([FromBody] int[] certificateIds) {
        // This delete is guarded by the Devices delete permission, not by a DeviceCertificates
        // permission; ConfigureAwait(false) has no effect on what follows, since only Ok() is
        // built after it.
        await CertificateManagementService.DeleteDeviceCertificatesAsync(DatabaseContext, certificateIds).ConfigureAwait(false);
        return Ok();
    }

    [SwaggerResponse(HttpStatusCode.OK, typeof(EntityDependencyView), Description = "On success, return EntityDependencyView")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Certificate template id is not found in db ")]
    [Route("api/cert-template/get-dependency")]
    [HttpPost]
    [ConnectAuthorize(PermissionTypes.CATemplatesModify, FunctionPermissions.Read)]
    public async Task<IActionResult> GetDependentRulesConfigurations ([FromBody] int[] certTemplateIds) {

        // POST is used so the id array can travel in the body; the action itself only reads and
        // returns the dependency view the service builds.
        EntityDependencyView dependencyView = await CertificateTemplateService.GetDependentRulesConfigurations(DatabaseContext, certTemplateIds);
        return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, dependencyView);
    }
}
