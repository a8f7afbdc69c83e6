/*
 * Exposes the license lifecycle over HTTP: registering by code, uploading an offline license file,
 * enabling and deleting licenses, paged listing, reading the enabled license and product
 * information, the EULA (accept, read, state), a location-services key, and product information
 * requested by the identity side. Each action hands the request's DatabaseContext, inherited from
 * BaseApiController, to the injected license service and only shapes the HTTP response around its
 * result. The location-key action is the only one that also inspects the connection, using
 * IsLocalRequest and IsAddressSet to decide whether the caller is local. Several actions are
 * marked AllowAnonymous and so skip authentication.
 */
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services.Licensing;
using Dratavo.Connect.ManagementServer.WebEntities;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;

using NSwag.Annotations;

using Serilog;

using System.Net;
using System.Reflection;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    public class LicenseController : BaseApiController
    {
        //IPv6 loopback address we receive from apache on the remote ip when we have limit to 127.0.0.1
        private const string NullIpAddress = "::1";
        /// <summary>
        /// The license service arrives by constructor injection and is held for the controller's
        /// lifetime in a get-only property.
        /// </summary>
        public LicenseController(ILicenseService licenseService)
        {
            LicenseService = licenseService;
        }

        private ILicenseService LicenseService { get; }

        [SwaggerResponse(System.Net.HttpStatusCode.Created, typeof(LicenseView), Description = "On success, return created License")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/license")]
        [HttpPost]
        [AllowAnonymous]
        [DbContextTransactionFilter]
        public async Task<IActionResult> RegisterLicense([FromBody]string registrationCode)
        {
            // The registration code comes from the raw JSON body as a single string, not a
            // wrapping object.
            LicenseView licenseView = await LicenseService.RegisterLicenseAsync(DatabaseContext, registrationCode);
            // Answers 201 with a Location path built from the new license's Id, e.g. Id 7 gives
            // "/api/license/7", and the view as body.
            return Created($"/api/license/{licenseView.Id}", licenseView);
        }

        [SwaggerResponse(System.Net.HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid license id.")]
        [SwaggerResponse(System.Net.HttpStatusCode.PaymentRequired, typeof(ErrorView), Description = "License is blocked, expired, or doesn't exist according to DRATAVO services.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/licenses/enable/{id:int}")]
        [HttpPut]
        [DbContextTransactionFilter]
        [ConnectAuthorize]
        public IActionResult EnableLicenseById([FromRoute(Name = "id")] int id)
        {
            // The action returns no body; the documented 404 and 402 outcomes are left to the
            // service call and to code outside this action.
            LicenseService.EnableLicenseById(DatabaseContext, id);
            return Ok();
        }

        /// <summary>
        /// Only callers holding Administration read permission reach this listing.
        /// </summary>
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(IEnumerable<LicenseView>), Description = "On success, return list of Licenses")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize(PermissionTypes.Administration, FunctionPermissions.Read)]
        [Route("api/licenses/")]
        [HttpGet]
        public IActionResult GetLicenses(
            [FromQuery] string sortProperty = null,
            [FromQuery] bool sortAsc = true,
            [FromQuery] int skip = 0,
            [FromQuery] int take = 25
            )
        {
            // Paging defaults to skip 0 and take 25; sortProperty may be null, and any other value
            // is passed to the service unchanged.
            var licensesPaginatedValues = LicenseService.GetLicenses(DatabaseContext, sortProperty, sortAsc, skip, take);
            // Only the current page of items goes into the body; the overall count travels
            // separately in a header.
            var response = ControllerResponseHelper.CreateResponse(Request, System.Net.HttpStatusCode.OK, licensesPaginatedValues.Items);

            // The header is written before the returned result executes, so it reaches the client
            // even though the response object was already built; e.g. 60 licenses with take 25
            // still report "60".
            Response.Headers.Add("total-count", licensesPaginatedValues.TotalCount.ToString());
            return response;
        }

        /// <summary>
        /// Served under both an unversioned and a "v1" route, and flagged with PublicApiMethod.
        /// </summary>
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(LicenseView), Description = "On success, return currently enabled license")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ErrorView), Description = "No enabled license exists.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/license/enabled")]
        [Route("api/v1/license/enabled")]
        [HttpGet]
        [ConnectAuthorize]
        [PublicApiMethod("cloud team")]
        public IActionResult GetEnabledLicense()
        {
            // The 404 documented above for a missing enabled license is not raised here; this
            // action returns whatever view the service gives back.
            LicenseView licenseView = LicenseService.GetEnabledLicense(DatabaseContext);
            return Ok(licenseView);
        }

        /// <summary>
        /// Anonymous, so product information can be read before any user has signed in.
        /// </summary>
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(ProductInformationView), Description = "On success, return currently enabled license")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ErrorView), Description = "No enabled license exists.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/license/product-information")]
        [HttpGet]
        [AllowAnonymous]
        public IActionResult GetProductInformation()
        {
            ProductInformationView productInformationView = LicenseService.GetProductInformationView(DatabaseContext);
            return Ok(productInformationView);
        }

        [SwaggerResponse(System.Net.HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid license id.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/license/{id:int}")]
        [HttpDelete]
        [DbContextTransactionFilter]
        [ConnectAuthorize]
        public IActionResult DeleteLicense([FromRoute(Name = "id")] int id)
        {
            // Deletion is by route id and, like enabling, runs under the transaction filter
            // attribute.
            LicenseService.DeleteLicenseById(DatabaseContext, id);
            return Ok();
        }

        [SwaggerResponse(System.Net.HttpStatusCode.Created, typeof(LicenseView), Description = "On success, return created License")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPost]
        [AllowAnonymous]
        [Route("api/license/upload")]
        public async Task<IActionResult> Upload([FromBody] FileView licenseFile)
        {
            // The uploaded license arrives as a FileView in the JSON body instead of a multipart
            // form, and the response mirrors RegisterLicense's 201 shape.
            var result = await LicenseService.AddOfflineLicense(DatabaseContext, licenseFile);
            return Created($"/api/license/{result.Id}", result);
        }

        [SwaggerResponse(System.Net.HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ErrorView), Description = "No product information exists.")]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid request parameters.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/license/accept-eula")]
        [AllowAnonymous]
        [HttpPut]
        public IActionResult AcceptEndUserLicenseAgreement()
        {
            // Takes no input at all: the acceptance is recorded through the service against the
            // current database state only.
            LicenseService.AcceptEndUserLicenseAgreement(DatabaseContext);
            return Ok();
        }

        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(string), Description = "On success, return currently enabled EULA (trial or regular)")]
        [SwaggerResponse(System.Net.HttpStatusCode.PaymentRequired, typeof(string), Description = "No enabled license found.")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ErrorView), Description = "No EULA exists.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/license/eula")]
        [AllowAnonymous]
        [HttpGet]
        public IActionResult GetEndUserLicenseAgreement()
        {
            // The EULA text goes back as a plain string; per the responses above it may be the
            // trial or the regular text.
            string endUserLicenseAgreement = LicenseService.GetEndUserLicenseAgreement(DatabaseContext);
            return Ok(endUserLicenseAgreement);
        }

        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(bool), Description = "On success, return OK")]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid product information.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/license/eula/state")]
        [AllowAnonymous]
        [HttpGet]
        public IActionResult CheckEndUserLicenseAgreementState()
        {
            // Returns the service's boolean directly, so clients get true or false with status
            // 200.
            return Ok(LicenseService.EndUserLicenseAgreementHasBeenAccepted(DatabaseContext));
        }

        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(string), Description = "On success, return OK")]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Service call failed.")]
        [Route("api/license/location-key")]
        [AllowAnonymous]
        [HttpGet]
        public async Task<IActionResult> GetLocationServicesKey()
        {
            // Passes both the raw remote address and the locality verdict, so the service can
            // treat local and remote callers differently.
            var locationToken = await LicenseService.GetLocationServicesKeyAsync(DatabaseContext, Request.HttpContext.Connection.RemoteIpAddress, IsLocalRequest()).ConfigureAwait(false);
            return Ok(locationToken);
        }

        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(DratavoProductInformationView), Description = "On success, return ProductInformationForIdentityView")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/license/dratavo-product")]
        [HttpGet]
        [ConnectAuthorize]
        public IActionResult GetDratavoProductInformation()
        {
            // Logs each such request through the class-scoped logger defined at the bottom of the
            // class.
            Log.Information("Identity requests Product and License information");
            DratavoProductInformationView dratavoProductInformationView = LicenseService.GetDratavoProductInformation(DatabaseContext);
            return Ok(dratavoProductInformationView);
        }

        /// <summary>
        /// Check if it is a local request in case of apache reverse proxy
        /// remote address is set as x-forwarded-for http header
        /// </summary>
        /// <returns>Is it a LocalReqeust</returns>
        private bool IsLocalRequest()
        {
            // Only the connection's own remote and local addresses are compared; no request header
            // is read here.
            ConnectionInfo conn = Request.HttpContext.Connection;

            // A remote address that is null or equal to "::1" counts as not set and falls through
            // to the local result below.
            if (IsAddressSet(conn.RemoteIpAddress))
            {
                if (!IsAddressSet(conn.LocalIpAddress))
                {
                    return IPAddress.IsLoopback(conn.RemoteIpAddress);
                }

                return conn.RemoteIpAddress.Equals(conn.LocalIpAddress);
            }

            // A missing remote address, or the "::1" value, is treated as local.
            return true;
        }

        private bool IsAddressSet(IPAddress address)
        {
            // Compares the textual form against "::1", so the IPv6 loopback is treated the same as
            // having no address.
            return address != null && address.ToString() != NullIpAddress;
        }

        /// <summary>
        /// Created inside a static initializer, so GetCurrentMethod's declaring type is
        /// LicenseController and every entry is tagged with that context.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
