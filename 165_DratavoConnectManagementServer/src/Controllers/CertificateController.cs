/*
 * Serves HTTP endpoints for certificates. These endpoints generate component certificates from a
 * root, list a root's component certificates, deploy and activate them, delete root certificates,
 * and validate a deploy request. Every action passes the request's DatabaseContext to the injected
 * ICertificateService. Generate, deploy and activate first ask the service whether the current
 * user may run a certificate action. If not, they log the refusal and throw InvalidStateException
 * with CertificateOperationInProgress. Delete makes the same check through the parameterless
 * overload, without the user id. Listing and validation make no such check. The listing endpoint
 * returns the component list in the body and sends its count and a deployed-set flag as headers.
 */
using System.Linq;
using System.Collections.Generic;
using Serilog;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services.Certificate;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Certificates;
using System;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    public class CertificateController : BaseApiController
    {
        /// <summary>
        /// A single static logger shared by all instances. Reflection on the current method gives
        /// CertificateController as its context, so log entries carry this class name.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private ICertificateService CertificateService { get; }

        public CertificateController(ICertificateService certificateService)
        {
            CertificateService = certificateService;
        }

        /// <summary>
        /// Api to generate component certificates for selected root certificate
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<CertificateInfoView>), Description = "On success, return list of generated certificates")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid certificate id or expiry date")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Certificate related operation already running")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/certificate/generate-component-certificates")]
        [HttpPost]
        [ConnectAuthorize(PermissionTypes.DeviceCertificates, FunctionPermissions.Update)]
        public async Task<IActionResult> GenerateComponentCertificatesFromRootAsync([FromBody] CertificateInfoView certificateInfoView)
        {
            var currentUserId = TokenUser.UserId;

            // The gate runs before any service work. A refused request therefore reaches neither
            // the service nor the database in this method.
            if (!CertificateService.CanRunCertificateActionForUser(currentUserId))
            {
                Log.Error("Certificate action running. Cannot continue with certificate generation");
                // Throwing, rather than returning a result, ends the request. The annotations list
                // this case as a BadRequest.
                throw new InvalidStateException(ErrorCode.CertificateOperationInProgress);
            }

            // The list of generated certificates returned by the service is sent as the 200 body.
            var result = await CertificateService.GenerateComponentCertificatesFromRootAsync(DatabaseContext, certificateInfoView, currentUserId);
            return Ok(result);
        }

        /// <summary>
        /// Api to fetch component certificates for requested root certificate
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<CertificateInfoView>), Description = "On success, return list of root certificates")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid root certificate thumbprint")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/certificate/fetch-component-certificates")]
        [HttpPost]
        [ConnectAuthorize(PermissionTypes.DeviceCertificates, FunctionPermissions.Update)]
        public IActionResult FetchComponentCertificatesStatusFromRoot([FromBody] string rootCertificateThumbprint, [FromQuery] bool? isActive = null)
        {
            // The service returns a tuple of the certificate info and a deployed flag. isActive is
            // optional, defaults to null and is passed through unchanged.
            var response = CertificateService.FetchComponentCertificatesStatusFromRoot(DatabaseContext, rootCertificateThumbprint, isActive);
            // The sequence is turned into a list once, so the count header and the body come from
            // the same items.
            var componentInfoViewList = response.certInfo.ToList();
            var result = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, componentInfoViewList);

            // Unlike the CA template listing, this count is simply the number of items in this
            // response, since no paging is applied here.
            Response.Headers.Add("total-count", componentInfoViewList.Count.ToString());
            // bool.ToString writes the header value as "True" or "False".
            Response.Headers.Add("activeInactiveSetExists", response.isActiveInactiveSetIsDeployed.ToString());

            return result;
        }

        /// <summary>
        /// Api to deploy selected certificates from root
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid root certificate thumbprint")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Certificate related operation already running")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/certificate/deploy-certificate")]
        [HttpPost]
        [ConnectAuthorize(PermissionTypes.DeviceCertificates, FunctionPermissions.Update)]
        public async Task<IActionResult> DeployCertificatesFromRootAsync([FromBody] ConnectCertificateDeployRequest deployRequest)
        {
            var currentUserId = TokenUser.UserId;
            // This debug entry is written before the gate, so refused attempts also leave a trace
            // at debug level.
            Log.Debug("DeployCertificateFromRootAsync started");

            if (!CertificateService.CanRunCertificateActionForUser(currentUserId))
            {
                Log.Error("Certificate action running. Cannot continue with certificate deployment");
                throw new InvalidStateException(ErrorCode.CertificateOperationInProgress);
            }

            await CertificateService.DeployCertificatesFromRootAsync(DatabaseContext, deployRequest, currentUserId);
            return Ok();
        }

        /// <summary>
        /// Api to activate all certificates from root
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid root certificate thumbprint")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Certificate related operation already running")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]       
        [Route("api/certificate/activate-certificate")]
        [HttpPost]
        [ConnectAuthorize(PermissionTypes.DeviceCertificates, FunctionPermissions.Update)]
        public async Task<IActionResult> ActivateCertificatesFromRootAsync([FromBody] string rootCertificateThumbprint, bool cancelSwitchOverOnIncompleteActivation, int mSWaitPeriodInMilliSeconds, bool overrideWaitTimer = false)
        {
            var currentUserId = TokenUser.UserId;

            if (!CertificateService.CanRunCertificateActionForUser(currentUserId))
            {
                Log.Error("Certificate action running. Cannot continue with certificate activation");
                throw new InvalidStateException(ErrorCode.CertificateOperationInProgress);
            }

            // Unlike deploy, the start entry is logged only after the gate has passed, and at
            // information level.
            Log.Information("ActivateCertificateFromRootAsync started");
            // All the activation options and the user id are forwarded unchanged. How the wait
            // period, the cancel flag and the override are applied is decided by the service.
            await CertificateService.ActivateCertificatesFromRootAsync(DatabaseContext, rootCertificateThumbprint, cancelSwitchOverOnIncompleteActivation, mSWaitPeriodInMilliSeconds, currentUserId, overrideWaitTimer);

            return Ok();
        }

        /// <summary>
        /// Api to delete Root Certificate
        /// </summary>        
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid certificate id which is not root certificate or active root certificate")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/certificate/delete-certificate")]
        [HttpDelete]
        [ConnectAuthorize(PermissionTypes.DeviceCertificates, FunctionPermissions.Delete)]
        public async Task<IActionResult> DeleteRootCertificatesAsync([FromBody] int[] certIds)
        {
            // This check uses the parameterless overload, so no user id is given to the gate for
            // deletion.
            if (!CertificateService.CanRunCertificateActionForUser())
            {
                Log.Error("Certificate action running. Cannot continue with root certificate removal");
                throw new InvalidStateException(ErrorCode.CertificateOperationInProgress);
            }

            // All the requested ids go to the service in a single call, with no user id.
            await CertificateService.DeleteRootCertificatesAsync(DatabaseContext, certIds);
            return Ok();
        }

        /// <summary>
        /// Api to validate deploy request
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(ConnectCertificateDeployValidationResult), Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid deployment configuration")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/certificate/validate-deploy-request")]
        [HttpPost]
        [ConnectAuthorize(PermissionTypes.DeviceCertificates, FunctionPermissions.Update)]
        public async Task<IActionResult> ValidateDeploymentRequestAsync([FromBody] ConnectCertificateDeployRequest deployRequest)
        {
            Log.Debug("Certificate deployment request validation started");

            // Validation has no in-progress gate and no user id. The result is returned in a 200
            // body whatever it reports.
            var validationResult =
                await CertificateService.ValidateDeploymentRequestAsync(DatabaseContext, deployRequest);

            return Ok(validationResult);
        }
    }
}
