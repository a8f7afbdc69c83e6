/*
 * Serves the management server's system endpoints on ASP.NET Core: health checks, password rules,
 * browser sign-in and sign-out through either an identity server or a generic SAML provider, and
 * the token endpoint for the password, refresh_token, token_exchange and client_credentials
 * grants. It also covers SAML and identity-server settings administration, root-certificate
 * listing, generation and multipart import, group-to-role mapping, frontend log intake and
 * password reset. A browser sign-in starts at LoginAsync, which returns the provider's HTML, and
 * continues at IDPLoginAsync, which parses the posted assertion. IDPLoginAsync then hands the user
 * to PrepareIDPLoginResponseAsync through a static scheduler keyed by external user id. That
 * method checks the license, matches groups, upserts the user and sets the JWT cookie. Endpoints
 * use the inherited DatabaseContext and the caller's TokenUser, and most are thin calls into the
 * injected services.
 */
using Asp.Versioning;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Primitives;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Net.Http.Headers;
using NSwag.Annotations;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Attributes;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Compression;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.Certificate;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Licensing;
using Dratavo.Connect.ManagementServer.Services.Ldap;
using Dratavo.Connect.ManagementServer.Services.Messaging;
using Dratavo.Connect.ManagementServer.Services.OAuthHelpers;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;
using Dratavo.Connect.ManagementServer.WebEntities.UserEntities;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using ITfoxtec.Identity.Saml2;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.AspNetCore.RateLimiting;
using AuthenticationHeaderValue = System.Net.Http.Headers.AuthenticationHeaderValue;
using ControllerBase = Microsoft.AspNetCore.Mvc.ControllerBase;
using Route = Microsoft.AspNetCore.Mvc.RouteAttribute;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    /// <summary>
    /// System management web services
    /// </summary>
    public class SystemController : BaseApiController
    {
#pragma warning disable IDE1006
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemController" /> class.
        /// </summary>
        /// <param name="identityClientAPI"></param>
        /// <param name="samlClientAPI"></param>
        /// <param name="oAuthApiService"></param>
        /// <param name="licenseDatabaseService"></param>
        /// <param name="identityService"></param>
        /// <param name="samlService"></param>
        /// <param name="identityDatabaseService"></param>
        /// <param name="certificateService"></param>
        public SystemController(IIdentityClientAPI identityClientAPI,
            ISAMLClientAPI samlClientAPI,
            IOAuthApiService oAuthApiService,
            ILicenseDatabaseService licenseDatabaseService,
            IIdentityService identityService,
            ISAMLService samlService,
            IIdentityDatabaseService identityDatabaseService,
            ISecurityService securityService,
            IBrowserNotificationService browserNotificationService,
            ICertificateService certificateService,
            IEmailService emailService,
            ISettingsService settingsService,
            IClusterOrchestrationService clusterOrchestrationService,
            IAuditLoggingService auditLoggingService,
            IJwtService jwtService,
            ICloudLinkDatabaseService cloudLinkDatabaseService,
            ILdapService ldapService,
            IAuthenticationOptionsService authenticationOptionsService,
            IUserPasswordResetService userPasswordResetService,
            IFeatureToggleService featureToggleService)
        {
            // Each injected service is kept for the lifetime of this controller instance. Most
            // database work goes through these services with the inherited DatabaseContext; the
            // exceptions are the SaveChanges call during SAML group matching and the join in
            // UserHasAnyAccessAsync.
            IdentityClientAPI = identityClientAPI;
            SAMLClientAPI = samlClientAPI;
            OAuthApiService = oAuthApiService;
            LicenseDatabaseService = licenseDatabaseService;
            IdentityService = identityService;
            SAMLService = samlService;
            IdentityDatabaseService = identityDatabaseService;
            SecurityService = securityService;
            BrowserNotificationService = browserNotificationService;
            this.certificateService = certificateService;
            EmailService = emailService;
            SettingsService = settingsService;
            ClusterOrchestrationService = clusterOrchestrationService;
            AuditLoggingService = auditLoggingService;
            JwtService = jwtService;
            CloudLinkDatabaseService = cloudLinkDatabaseService;
            LdapService = ldapService;
            AuthenticationOptionsService = authenticationOptionsService;
            UserPasswordResetService = userPasswordResetService;
            FeatureToggleService = featureToggleService;
        }

        /// <summary>
        /// certificateService is a readonly field and the other dependencies are get-only
        /// properties. Both forms are assigned only in the constructor, so none of them changes
        /// after construction.
        /// </summary>
        private readonly ICertificateService certificateService;
        private IIdentityClientAPI IdentityClientAPI { get; }
        private ISAMLClientAPI SAMLClientAPI { get; }
        private IOAuthApiService OAuthApiService { get; }
        private ILicenseDatabaseService LicenseDatabaseService { get; }
        private IIdentityService IdentityService { get; }
        private ISAMLService SAMLService { get; }
        private IIdentityDatabaseService IdentityDatabaseService { get; }
        private ISecurityService SecurityService { get; }
        private IBrowserNotificationService BrowserNotificationService { get; }
        private IEmailService EmailService { get; }
        private ISettingsService SettingsService { get; }
        private IClusterOrchestrationService ClusterOrchestrationService { get; }
        private IAuditLoggingService AuditLoggingService { get; }
        private IJwtService JwtService { get; }
        private ICloudLinkDatabaseService CloudLinkDatabaseService { get; }
        private ILdapService LdapService { get; }
        private IAuthenticationOptionsService AuthenticationOptionsService { get; }
        private IUserPasswordResetService UserPasswordResetService { get; }
        private IFeatureToggleService FeatureToggleService { get; }

        /// <summary>
        /// Gets the health status of the system.
        /// </summary>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<HealthStatusView>), Description = "Get health status of the system")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("api/system/health-check")]
        [Microsoft.AspNetCore.Mvc.Route("api/v1/system/health-check")]
        [PublicApiMethod("cloud team")]
        [HttpGet]
        [ConnectAuthorize(
            PermissionTypes.SystemHealth,
            FunctionPermissions.Read,
            PermissionTypes.CertificateManagement,
            FunctionPermissions.Read)]
        public async Task<IEnumerable<HealthStatusView>> GetHealthCheckAsync()
        {
            // All three health-check versions read the same data from ClusterOrchestrationService
            // and differ only in the view type each status item is projected into. Select is lazy,
            // so the projection runs when the result is enumerated for serialization.
            var healthStatus = await ClusterOrchestrationService.GetHealthStatusAsync();
            return healthStatus.Select(x => new HealthStatusView(x));
        }

        /// <summary>
        /// Gets the health status of the system.
        /// </summary>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<HealthStatusViewV2>), Description = "Get health status of the system")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ApiVersion(2.0)]
        [Microsoft.AspNetCore.Mvc.Route("api/v{version:apiVersion}/system/health-check")]
        [PublicApiMethod("cloud team")]
        [HttpGet]
        [ConnectAuthorize(
            PermissionTypes.SystemHealth,
            FunctionPermissions.Read,
            PermissionTypes.CertificateManagement,
            FunctionPermissions.Read)]
        public async Task<IEnumerable<HealthStatusViewV2>> GetHealthCheckV2Async()
        {
            // Reached through the version segment of the route, for example
            // api/v2/system/health-check. It carries the same permission requirements as the other
            // versions.
            var healthStatus = await ClusterOrchestrationService.GetHealthStatusAsync();
            return healthStatus.Select(x => new HealthStatusViewV2(x));
        }

        /// <summary>
        /// Gets the health status of the system.
        /// </summary>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<HealthStatusViewV3>), Description = "Get health status of the system")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ApiVersion(3.0)]
        [Microsoft.AspNetCore.Mvc.Route("api/v{version:apiVersion}/system/health-check")]
        [PublicApiMethod]
        [HttpGet]
        [ConnectAuthorize(
            PermissionTypes.SystemHealth,
            FunctionPermissions.Read,
            PermissionTypes.CertificateManagement,
            FunctionPermissions.Read)]
        public async Task<IEnumerable<HealthStatusViewV3>> GetHealthCheckV3Async()
        {
            // Version 3 uses the same data and permissions as the earlier versions but projects
            // into HealthStatusViewV3.
            var healthStatus = await ClusterOrchestrationService.GetHealthStatusAsync();
            return healthStatus.Select(x => new HealthStatusViewV3(x));
        }

        /// <summary>
        /// Runs the health check.
        /// </summary>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("api/system/health-check")]
        [HttpPut]
        [ConnectAuthorize(
            PermissionTypes.SystemHealth,
            FunctionPermissions.Read,
            PermissionTypes.CertificateManagement,
            FunctionPermissions.Read)]
        public async Task<IActionResult> RunHealthCheckAsync()
        {
            // The PUT starts a new run and returns an empty 200. The results are read afterwards
            // through the GET routes above.
            await ClusterOrchestrationService.RunHealthCheckAsync();
            return Ok();
        }

        /// <summary>
        /// Validates if the authorization token is valid and the user has access to the system.
        /// Response indicates whether the token is still valid or not.
        /// </summary>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, typeof(ErrorView), Description = "Unauthorized error.")]
        [Microsoft.AspNetCore.Mvc.Route("api/system/validate-token")]
        [HttpGet]
        [ConnectAuthorize]
        [EnableRateLimiting("Authentication")]
        public IActionResult ValidateToken() => Ok();

        /// <summary>
        /// Validates that the given password meets all password rules in the system or not.
        /// </summary>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(ValidatePasswordResultView), Description = "List of requirement codes or empty list if the password is acceptable")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("api/system/validate-password")]
        [HttpPost]
        [AllowAnonymous]
        public IActionResult ValidatePassword([FromBody] ValidatePasswordInputView validatePasswordInputView)
        {
            // No authentication is required. The response pairs the unmet rule codes from
            // SecurityService with the current password policy from SettingsService, so a client
            // can show both the failures and the full set of rules.
            ValidatePasswordResultView result = new()
            {
                Codes = SecurityService.ValidatePassword(DatabaseContext, validatePasswordInputView.Password),
                Requirements = SettingsService.GetPasswordSecurityConfig(DatabaseContext)
            };
            return Ok(result);
        }

        /// <summary>
        /// Returns the SAML api metadata
        /// </summary>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(string), Description = "Metadata")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("api/metadata")]
        [HttpGet]
        [AllowAnonymous]
        [Produces("application/xml")]
        public IActionResult GetMetadata()
        {
            // The SAML metadata XML from IdentityClientAPI is written out as its OuterXml string
            // with an application/xml content type.
            XmlDocument metaXmlDoc = IdentityClientAPI.GetMetadataXml();
            return Content(metaXmlDoc.OuterXml, "application/xml");
        }

        /// <summary>
        /// SAML Login endpoint
        /// </summary>
        /// <returns></returns>
        [Microsoft.AspNetCore.Mvc.Route("login")]
        [HttpGet]
        [AllowAnonymous]
        [EnableRateLimiting("Authentication")]
        public async Task<IActionResult> LoginAsync([FromQuery] string relayState = null)
        {
            // Both settings rows are loaded before branching. identitySettings is read without a
            // null test below, while samlSettings is only read through null-tolerant patterns.
            IdentitySettings identitySettings = await IdentityDatabaseService.GetSettingsAsync(DatabaseContext, IDPSource.DRATAVO_Identity);
            IdentitySettings samlSettings = await IdentityDatabaseService.GetActiveIDPSettingsByTypeAsync(DatabaseContext, IDPSource.Saml);

            // The relay state "idp", matched case-insensitively so "IDP" also counts, marks an
            // explicit provider login. It is replaced by an empty relay state so it is not
            // forwarded to the provider, and it only changes the outcome when both providers are
            // disabled.
            var explicitIdpLogin = false;
            if (string.Equals(relayState, "idp", StringComparison.InvariantCultureIgnoreCase))
            {
                explicitIdpLogin = true;
                relayState = "";
            }

            // Identity-server login takes precedence, so an enabled SAML configuration is used
            // only when the identity server is off. A failure while building the provider HTML
            // goes to the error page rather than falling through to SAML.
            if (identitySettings.Enabled)
            {
                try
                {
                    string asyncData = IdentityClientAPI.LoginRequest(relayState, identitySettings);
                    return Content(asyncData, "text/html", Encoding.UTF8);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to redirect to Identity login page.");
                    return HttpResponseHelper.MakeErrorPageRedirect(Request, Response, "Identity_Server_Unavailable", true, true);
                }
            }

            // The property pattern treats a null SAML row the same as a disabled one.
            if (samlSettings is { Enabled: true })
            {
                try
                {
                    string asyncData = SAMLClientAPI.LoginRequest(relayState, samlSettings);
                    return Content(asyncData, "text/html", Encoding.UTF8);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to redirect to Identity login page.");
                    return HttpResponseHelper.MakeErrorPageRedirect(Request, Response, "Identity_Server_Unavailable", true, true);
                }
            }

            // Reached only when neither provider is enabled. The explicit flag turns this case
            // into an error page instead of the ordinary local login page.
            if (explicitIdpLogin)
            {
                Log.Information("IDP login attempted but setting is disabled");
                return HttpResponseHelper.MakeErrorPageRedirect(Request, Response, "identitylogindisabled", true);
            }

            string domainName = new Uri(UriHelper.GetDisplayUrl(Request)).GetLeftPart(UriPartial.Authority);
            return Redirect(domainName + "/Connect/#/login");
        }

        /// <summary>
        /// Login endpoint for Identity
        /// </summary>
        /// <param name="formData"></param>
        /// <returns></returns>
        [OpenApiIgnore]
        [SwaggerResponse(HttpStatusCode.Found, null, Description = "To Connect or error page")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("api/identitylogin")]
        [HttpPost]
        [AllowAnonymous]
        [PublicApiMethod("identity")]
        [EnableRateLimiting("Authentication")]
        public async Task<IActionResult> IDPLoginAsync([FromForm] IFormCollection formData)
        {
            // The provider posts its SAML response to this endpoint. Both settings rows are loaded
            // again because the login request and this callback are separate HTTP requests.
            IdentitySettings identitySettings = await IdentityDatabaseService.GetSettingsAsync(DatabaseContext, IDPSource.DRATAVO_Identity).ConfigureAwait(false);
            IdentitySettings samlSettings = await IdentityDatabaseService.GetActiveIDPSettingsByTypeAsync(DatabaseContext, IDPSource.Saml).ConfigureAwait(false);

            // Login is refused only when the identity server is off and no active SAML row is
            // returned at all. A returned SAML row passes this test and is used for parsing in the
            // else branch below, whatever its Enabled flag.
            if (!identitySettings.Enabled && samlSettings is null)
            {
                Log.Information("IDP login attempted but setting is disabled");
                return HttpResponseHelper.MakeErrorPageRedirect(Request, Response, "identitylogindisabled", true);
            }

            // The form is copied into the key/value list shape the client API parsers take.
            // Building the copy also runs the optional verbose logging of every posted field.
            List<KeyValuePair<string, StringValues>> formDataList = GetListFromForm(formData);

            var userIdentityInfo = new UserIdentityInfo();

            try
            {
                // Parsing follows the same precedence as LoginAsync: the identity server's parser
                // when it is enabled, otherwise the SAML parser. The guard above ensures
                // samlSettings is non-null when the SAML parser is reached.
                if (identitySettings.Enabled)
                {
                    Log.Debug(identitySettings.ToString());
                    userIdentityInfo = IdentityClientAPI.GetUserIdentityInfo(formDataList, identitySettings);
                }
                else
                {
                    Log.Debug(samlSettings.ToString());
                    userIdentityInfo = SAMLClientAPI.GetUserIdentityInfo(formDataList, samlSettings);
                }
            }
            catch (Exception ex)
            {
                // With SAML enabled, a parse failure is final. Otherwise the failure is attributed
                // to stale identity-server metadata: the metadata is refetched and stored, and the
                // assertion is parsed once more. When both providers are enabled, the failed parse
                // was the identity server's, yet this branch reports SAMLParsingFailed without a
                // retry.
                if (samlSettings?.Enabled == true)
                {
                    Log.Error(ex, "IDP login failed during SAML parsing.");
                    return HttpResponseHelper.MakeErrorPageRedirect(Request, Response, "SAMLParsingFailed", true, true);
                }

                Log.Warning(ex, "IDP login failed during SAML parsing. Refetching Identity metadata.");

                // The refetched settings are stored before the retry, so later logins use them
                // even if this retry fails.
                IdentitySettings refetchedIdentitySettings = await IdentityClientAPI.RefetchIdentityMetadata(identitySettings).ConfigureAwait(false);
                await IdentityService.SaveIdentityServerMetadata(DatabaseContext, refetchedIdentitySettings).ConfigureAwait(false);

                Log.Information("Successfully refetched and updated Identity Metadata. Reattempting login.");

                // Only one retry is made. Every failure of it ends on an error page, with more
                // specific codes for invalid-audience and Saml2RequestException cases.
                try
                {
                    userIdentityInfo = IdentityClientAPI.GetUserIdentityInfo(formDataList, refetchedIdentitySettings);
                }
                catch (SecurityTokenInvalidAudienceException stiae)
                {
                    Log.Error(stiae, "IDP login failed during SAML parsing - invalid audience");
                    return HttpResponseHelper.MakeErrorPageRedirect(Request, Response, "SAMLInvalidAudience", true, true);
                }
                catch (Saml2RequestException sre)
                {
                    Log.Error(sre, "Error during SAML parsing");
                    
                    // Saml2RequestException messages are matched by exact text, so a message
                    // worded differently falls to the default SAMLParsingFailed code. For example,
                    // the message "Invalid issuer" redirects with SAMLInvalidIssuer.
                    switch (sre.Message)
                    {
                        case "Invalid saml2 version":
                            return HttpResponseHelper.MakeErrorPageRedirect(Request, Response, "SAMLInvalidVersion", true, true);
                        case "Invalid issuer":
                            return HttpResponseHelper.MakeErrorPageRedirect(Request, Response, "SAMLInvalidIssuer", true, true);
                        case "Response needs to be signed":
                        case "Invalid signature":
                        case "There is more then one Signature element.":
                            return HttpResponseHelper.MakeErrorPageRedirect(Request, Response, "SAMLInvalidSignature", true, true);
                        case "Missing element Destination":
                        case "Invalid element Destination":
                        case "Missing element Status":
                        case "Missing assertion node":
                        case "There should be exactly one assertion element":
                        case "invalid element name":
                            return HttpResponseHelper.MakeErrorPageRedirect(Request, Response, "SAMLInvalidResponse", true, true);
                        default:
                            return HttpResponseHelper.MakeErrorPageRedirect(Request, Response, "SAMLParsingFailed", true, true);
                    }
                }
                catch (Exception ex2)
                {
                    Log.Error(ex2, "Identity login failed during SAML parsing. Again.");
                    return HttpResponseHelper.MakeErrorPageRedirect(Request, Response, "SAMLParsingFailed", true, true);
                }
            }

            // Everything after parsing runs through the static scheduler created with
            // CreateWithCriticalSection, keyed by the user's external id and shared by all
            // controller instances. When no security user was parsed, the key is the empty string,
            // so all such requests share one key.
            return await SamlRequestProcessorSynchronizer
                .Execute(userIdentityInfo.securityUser?.ExternalId ?? string.Empty,
                    () => PrepareIDPLoginResponseAsync(userIdentityInfo, identitySettings, samlSettings));
        }

        /// <summary>
        /// Turns a parsed identity into a session. The steps run in this order: license gate, group
        /// matching, access decision, user upsert and group assignment, token lifetime, EULA gate,
        /// then JWT cookie, audit entry and redirect. Any exception after the license gate lands on
        /// the SAMLParsingFailed error page, so database failures are reported with that code too.
        /// </summary>
        private async Task<IActionResult> PrepareIDPLoginResponseAsync(
            Services.UserIdentityInfo userIdentityInfo,
            IdentitySettings identitySettings,
            IdentitySettings samlSettings)
        {
            // The same feature toggle, checked with the same arguments in GetListFromForm and
            // IDPLogoutAsync, decides whether ToString includes verbose details.
            bool verboseLogging = FeatureToggleService.TestFeatureEnabled(
                DatabaseContext,
                FeatureToggleEnum.ExtraIDPLogging,
                10000);

            Log.Debug(userIdentityInfo.ToString(verboseLogging));

            // The license gate runs before any user or group is written, so a missing, expired,
            // blocked or unrecognised license leaves the database untouched. Each of these cases
            // redirects to the error page with "register-license" as the last argument.
            License currentEnabledLicense = GetEnabledLicense();
            if (currentEnabledLicense == null)
            {
                Log.Error("No enabled license found");
                return HttpResponseHelper.MakeErrorPageRedirect(Request, Response, ErrorCode.NoEnabledLicense.ToString(), false, true, "register-license");
            }

            // Only Active continues; every other status, including any not listed here, ends in a
            // redirect.
            switch (currentEnabledLicense.Status)
            {
                case LicenseStatus.Active:
                    break;

                case LicenseStatus.Expired:
                    Log.Error("Currently enabled license is expired.");
                    return HttpResponseHelper.MakeErrorPageRedirect(Request, Response, ErrorCode.LicenseExpired.ToString(), false, true, "register-license");

                case LicenseStatus.Blocked:
                    Log.Error("Currently enabled license is blocked by DRATAVO.");
                    return HttpResponseHelper.MakeErrorPageRedirect(Request, Response, ErrorCode.LicenseBlocked.ToString(), false, true, "register-license");

                default:
                    Log.Error("Unknown license state.");
                    return HttpResponseHelper.MakeErrorPageRedirect(Request, Response, ErrorCode.UnknownLicenseStatus.ToString(), false, true, "register-license");
            }

            try
            {
                // The source starts as Local and is then overridden: it becomes the
                // identity-server source when the identity server is enabled, and Saml whenever
                // SAML is enabled, even if the identity server is too. Parsing in IDPLoginAsync
                // prefers the identity server, so with both enabled an assertion parsed by the
                // identity server is matched against groups as SAML here.
                IDPSource source = IDPSource.Local;
                source = identitySettings.Enabled ? IDPSource.DRATAVO_Identity : source;
                if (samlSettings != null && samlSettings.Enabled)
                {
                    source = IDPSource.Saml;
                }

                List<SecurityGroup> securityGroups = new();
                List<string> parsedGroupExternalIds = [];

                // Match IDP groups with Connect groups
                if (source == IDPSource.Saml)
                {
                    // newGroups counts every IDP group without a matching Connect group, whether
                    // it was created or skipped. The log after the loop reports which of the two
                    // happened.
                    int newGroups = 0;
                    // Groups come first from the MemberOf claim, parsed by SAMLService. Only when
                    // that yields an empty list does the code fall back to groupExternalIds on the
                    // parsed identity.
                    var memberOfClaim = userIdentityInfo.allClaims.FirstOrDefault(x => x.Type == ClaimName.MemberOf.ToString())?.Value;
                    parsedGroupExternalIds = SAMLService.ParseGroupsFromMemberOfClaim(memberOfClaim);
                    Log.Debug("SAML user has {Count} groups in {Claim} claim", parsedGroupExternalIds.Count, ClaimName.MemberOf.ToString());

                    if (parsedGroupExternalIds.Count == 0)
                    {
                        Log.Debug("SAML user has {Count} groups in groupExternalIds claim", userIdentityInfo.groupExternalIds.Count);
                        parsedGroupExternalIds = userIdentityInfo.groupExternalIds;
                    }

                    // Groups are matched by name, not by external id. Example: IDP groups A, B and
                    // C, with only A present in Connect and AutoCreateGroups off, give
                    // securityGroups = [A] and newGroups = 2. With AutoCreateGroups on, B and C
                    // are created with source Saml and all three are assigned.
                    foreach (string groupName in parsedGroupExternalIds)
                    {
                        Log.Debug("group {GroupName}", groupName);
                        SecurityGroup securityGroup = await SecurityService.GetGroupByNameAsync(DatabaseContext, groupName);

                        if (securityGroup != null)
                        {
                            Log.Debug("found matching group in Connect: {ConnectGroup}", securityGroup);
                            // The matched group's ExternalId is overwritten with the IDP name.
                            // SaveChanges after the loop persists this change for groups tracked
                            // by the context.
                            securityGroup.ExternalId = groupName;
                            securityGroups.Add(securityGroup);
                        }
                        else if (samlSettings.AutoCreateGroups)
                        {
                            Log.Debug("matching group in Connect not found. Will create it");
                            UserGroupInputView userGroupInputView = new()
                            {
                                Name = groupName,
                                Source = IDPSource.Saml
                            };
                            // CreateGroup returns the new group, and its ExternalId is set the
                            // same way as for an existing group.
                            securityGroup = await SecurityService.CreateGroup(DatabaseContext, userGroupInputView);
                            securityGroup.ExternalId = groupName;
                            securityGroups.Add(securityGroup);
                            newGroups++;
                        }
                        else
                        {
                            Log.Debug("matching group in Connect not found.");
                            newGroups++;
                        }
                    }

                    // A single SaveChanges after the loop writes the ExternalId updates. It runs
                    // even when no group changed.
                    DatabaseContext.SaveChanges();

                    if (newGroups > 0)
                    {
                        if (samlSettings.AutoCreateGroups)
                        {
                            Log.Debug("created {NewGroups} new groups", newGroups);
                        }
                        else
                        {
                            Log.Debug("skipped creation of {NewGroups} new groups", newGroups);
                        }
                    }
                }
                else if (source == IDPSource.DRATAVO_Identity)
                {
                    // Identity-server groups are matched by external id and source. Only the
                    // external ids of groups found in Connect go into parsedGroupExternalIds, and
                    // unknown ids are dropped without creating groups. A null list leaves both
                    // collections empty.
                    if (userIdentityInfo.groupExternalIds != null)
                    {
                        List<SecurityGroup> securityGroupsByExternalId = await SecurityService.GetGroupByExternalIdsAsync(
                            DatabaseContext,
                            userIdentityInfo.groupExternalIds,
                            IDPSource.DRATAVO_Identity);

                        parsedGroupExternalIds.AddRange(securityGroupsByExternalId.Select(x => x.ExternalId));

                        securityGroups.AddRange(securityGroupsByExternalId);
                    }
                }

                // The default-role config is read once and used twice: for the access decision,
                // and to give a role to a user who ends up with none.
                DefaultRoleConfigView defaultRoleConfig = SettingsService.GetDefaultRoleConfigView(DatabaseContext);

                // Access is decided before the upsert, so a user with no route to any role is
                // rejected here without a user row being created or updated.
                var userHasAnyAccess = await UserHasAnyAccessAsync(defaultRoleConfig, parsedGroupExternalIds, userIdentityInfo.securityUser, source);

                if (!userHasAnyAccess)
                {
                    Log.Information("{IdpSource} user has no roles and no default role is defined. User access denied.", source);
                    return HttpResponseHelper.MakeErrorPageRedirect(Request, Response, "access_denied", false, true);
                }

                // The user is created or updated from the IDP data before group assignment. The
                // returned entity's Id, not the parsed user, is used for the rest of the flow.
                SecurityUser connectSecurityUser = await SecurityService.UpsertSecurityUserByIDPId(DatabaseContext, userIdentityInfo.securityUser, source);

                // Membership is set from the matched groups only; for SAML these include any
                // groups auto-created above.
                await SecurityService.AssignUserToGroups(DatabaseContext, connectSecurityUser, securityGroups);

                // The user view is loaded after group assignment, so RoleNames is read only once
                // the memberships have been written.
                UserView connectUser = await SecurityService.GetUserByUserId(DatabaseContext, connectSecurityUser.Id);

                // A user still without roles gets the default role's name added to RoleNames in
                // memory only, so the permission map below sees that role. If the id no longer
                // resolves to a role, RoleNames stays empty.
                if (connectUser.RoleNames.Count == 0 && defaultRoleConfig?.DefaultRoleId != null)
                {
                    var defaultRoleId = defaultRoleConfig.DefaultRoleId.Value;

                    Log.Warning("{IdpSource} user has no roles. Will assign the default role with Id: {DefaultRoleId}", source, defaultRoleId);

                    SecurityRole role = SecurityService.GetRoleById(DatabaseContext, defaultRoleId);
                    if (role != null)
                    {
                        connectUser.RoleNames.Add(role.Name);

                        Log.Information(" added default role {DefaultRoleName}", role.Name);
                    }
                }

                // Only the first element of the returned tuple is kept. It is the permission map
                // consulted by the EULA branch.
                var (permissionAccessMap, _, _) = SecurityService.GetAllPermissionAccessMappingsForRoles(DatabaseContext, connectUser.RoleNames);

                FeLoginTimeoutConfigView feLoginTimeoutConfigView = await SettingsService.GetFeLoginTimeoutConfig(DatabaseContext);

                // The lifetime is in seconds. With the frontend timeout enabled it is
                // TimeoutInMins * 60, so 30 minutes gives 1800; otherwise it is
                // MSParameterInfo.OauthAccessTokenIdentityLifetimeSeconds.
                int tokenLifeTimeInSeconds = feLoginTimeoutConfigView.Enabled ? (feLoginTimeoutConfigView.TimeoutInMins * 60) : MSParameterInfo.OauthAccessTokenIdentityLifetimeSeconds;

                // The provider's session end can replace the lifetime only when the frontend
                // timeout is disabled; an enabled timeout is not overridden.
                if (!feLoginTimeoutConfigView.Enabled && userIdentityInfo.sessionExpirationUtc.HasValue)
                {
                    // The cast truncates toward zero: a session ending 3600.7 s from now gives
                    // 3600, and the lifetime becomes 3610 once the 10-second margin is added. A
                    // session that has already ended gives zero or less and keeps the default
                    // lifetime.
                    int calculatedTimeout = (int)(userIdentityInfo.sessionExpirationUtc.Value - DateTime.UtcNow).TotalSeconds;
                    if (calculatedTimeout > 0)
                    {
                        if (Log.IsEnabled(Serilog.Events.LogEventLevel.Information))
                        {
                            Log.Information(
                                "Connect expiration token timeout ({TokenLifeTimeInSeconds}s) has been replaced with identity provider expiration ({IdentityLifeTimeInSeconds}s)",
                                tokenLifeTimeInSeconds,
                                calculatedTimeout);
                        }

                        tokenLifeTimeInSeconds = calculatedTimeout + 10;
                    }
                }
                
                Log.Debug($"Creating token with lifetime {tokenLifeTimeInSeconds} seconds.");

                // The provider's name identifier and session index are stored in the token.
                // LogoutInternalAsync later reads them from TokenUser to build the provider logout
                // request.
                TokenUser user = new(connectSecurityUser.Id, false, tokenLifeTimeInSeconds)
                {
                    IdpClaimNameIdentifier = userIdentityInfo.claimNameIdentifier,
                    IdpClaimSessionIndex = userIdentityInfo.claimSessionIndex
                };

                // The EULA gate runs after the user has been upserted and assigned to groups, so
                // those writes persist even when the login is then blocked.
                if (!LicenseDatabaseService.GetProductInformation(DatabaseContext).EulaAccepted)
                {
                    Log.Error("EULA not accepted. Blocking IDPLogin API call.");
                    // Holders of Create or Update on UserSecurity are sent to the
                    // license-agreement page; every other user lands on the noeula error page.
                    FunctionPermissions eulaAdminPermission = permissionAccessMap[PermissionTypes.UserSecurity];
                    if (eulaAdminPermission.HasFlag(FunctionPermissions.Create) || eulaAdminPermission.HasFlag(FunctionPermissions.Update))
                    {
                        Log.Debug("Redirecting admin to accept EULA");
                        string tmpDomainName = new Uri(UriHelper.GetDisplayUrl(Request)).GetLeftPart(UriPartial.Authority);
                        tmpDomainName += "/Connect/#/license-agreement";
                        return Redirect(tmpDomainName);
                    }

                    Log.Information("Redirecting user to EULA error page");
                    return HttpResponseHelper.MakeErrorPageRedirect(Request, Response, "noeula", true, true);
                }

                // The redirect keeps only the authority of the current request URL and appends the
                // SPA route.
                string domainName = new Uri(UriHelper.GetDisplayUrl(Request)).GetLeftPart(UriPartial.Authority);

                string redirectUrl;
                if (userIdentityInfo.relayState != null)
                {
                    redirectUrl = $"{domainName}/Connect/#{userIdentityInfo.relayState}";
                }
                else
                {
                    redirectUrl = $"{domainName}/Connect/#/devices";
                }

                // The JWT is created only after every gate has passed. It is then written as a
                // cookie with the same lifetime as the token and recorded as a login against
                // identitySettings when that is enabled, otherwise against samlSettings.
                string token = JwtService.CreateJwt(user);

                CookieHelper.SetTokenCookie(Response, Request, token, tokenLifeTimeInSeconds);
                AuditLoggingService.UserLogin(user.UserId, identitySettings.Enabled ? identitySettings : samlSettings);

                return Redirect(redirectUrl);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Identity login failed during processing and token generation");
                return HttpResponseHelper.MakeErrorPageRedirect(Request, Response, "SAMLParsingFailed", true, true);
            }
        }

        /// <summary>
        /// logout the user by clearing the connect token cookie
        /// </summary>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.Found, typeof(ErrorView), Description = "To login page")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("logout")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<IActionResult> LogoutAsync([FromQuery] bool userinitiated = false, [FromQuery] string explanation = null)
        {
            return await LogoutInternalAsync(userinitiated, explanation).ConfigureAwait(false);
        }

        /// <summary>
        /// Shared by the logout endpoint and the refresh-token failure paths in Token. A
        /// user-initiated logout of a non-local token user returns the provider's logout HTML and
        /// stops there, without clearing the cookie or writing an audit entry in this method. All
        /// other calls clear the cookie and redirect either to the login page or to the SPA logout
        /// route.
        /// </summary>
        private async Task<IActionResult> LogoutInternalAsync(bool userInitiated, string explanation = null)
        {
            // TokenUser is null for anonymous callers, and the property pattern rejects null, so
            // anonymous calls go to the cookie-clearing branch.
            if (TokenUser is { IsLocal: false } && userInitiated)
            {
                try
                {
                    IdentitySettings identitySettings = await IdentityDatabaseService
                        .GetSettingsAsync(DatabaseContext, IDPSource.DRATAVO_Identity)
                        .ConfigureAwait(false);
                    IdentitySettings samlSettings = await IdentityDatabaseService
                        .GetActiveIDPSettingsByTypeAsync(DatabaseContext, IDPSource.Saml)
                        .ConfigureAwait(false);
                    string asyncData = null;
                    // The identity server again takes precedence over SAML. The provider API
                    // builds the logout request from the session index and name identifier carried
                    // in the token.
                    if (identitySettings.Enabled)
                    {
                        asyncData = IdentityClientAPI.LogoutRequest(
                            TokenUser.IdpClaimSessionIndex,
                            TokenUser.IdpClaimNameIdentifier,
                            identitySettings);
                    }
                    else if (samlSettings is { Enabled: true })
                    {
                        asyncData = SAMLClientAPI.LogoutRequest(
                            TokenUser.IdpClaimSessionIndex,
                            TokenUser.IdpClaimNameIdentifier,
                            samlSettings);
                    }

                    Response.Headers.ContentType = "text/html";
                    return Content(asyncData);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to logout from Identity.");
                    // The exception is rethrown after logging, so a provider failure propagates
                    // out of the action instead of falling back to a local logout.
                    throw;
                }
            }
            Log.Debug("clearing connecttoken cookie");
            CookieHelper.ClearTokenCookie(Response, Request);
            // An audit entry is written only for a user-initiated logout by an authenticated
            // caller. The internal calls from Token pass false and leave no logout record.
            if (TokenUser is not null && userInitiated)
            {

                AuditLoggingService.UserLogout(TokenUser.UserId);
            }
            // Without an explanation the browser goes to /Connect/login. With one, the text is
            // appended as given, so explanation=expired redirects to
            // /Connect/#/logout?explanation=expired.
            if (string.IsNullOrEmpty(explanation))
            {
                return Redirect(new Uri("/Connect/login", UriKind.Relative).ToString());
            }
            string v = "/Connect/#/logout?explanation=" + explanation;
            string uri = new Uri(v, UriKind.Relative).ToString();
            return Redirect(uri);
        }

        /// <summary>
        /// Logout endpoint for Identity
        /// </summary>
        /// <param name="formData"></param>
        /// <returns></returns>
        [OpenApiIgnore]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.Found, typeof(ErrorView), Description = "To login page")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("api/identitylogout")]
        [HttpPost]
        [AllowAnonymous]
        [PublicApiMethod("identity")]
        public async Task<IActionResult> IDPLogoutAsync([FromForm] IFormCollection formData)
        {
            // Handles both directions of provider-driven logout posted as a form. A SAMLResponse
            // field means the provider is answering a logout this server started; anything else is
            // treated as a provider-initiated logout request. The cookie is cleared and the logout
            // audited before either branch runs.
            IdentitySettings identitySettings = await IdentityDatabaseService.GetSettingsAsync(DatabaseContext, IDPSource.DRATAVO_Identity);
            IdentitySettings samlSettings = await IdentityDatabaseService.GetActiveIDPSettingsByTypeAsync(DatabaseContext, IDPSource.Saml);

            Log.Debug("clearing connecttoken cookie");
            CookieHelper.ClearTokenCookie(Response, Request);

            bool verboseLogging = FeatureToggleService.TestFeatureEnabled(
                DatabaseContext,
                FeatureToggleEnum.ExtraIDPLogging,
                10000);
            List<KeyValuePair<string, StringValues>> formDataList = GetListFromForm(formData);
            // List.Find returns a default pair with a null Key when nothing matches, so this tests
            // for the presence of a form field named exactly SAMLResponse.
            bool responseLogout = formDataList.Find(x => x.Key == "SAMLResponse").Key is not null;

            // TokenUser is present only if the browser sent a valid token with this post. Clearing
            // the cookie above changes the response, not the current request.
            if (TokenUser != null)
            {
                AuditLoggingService.UserLogout(TokenUser.UserId, identitySettings.Enabled ? identitySettings : samlSettings);
            }

            // For a logout response, processing errors are logged and ignored, and the browser is
            // redirected to the login page in every case.
            if (responseLogout)
            {
                Log.Debug("IDP logout response");

                if (identitySettings.Enabled)
                {
                    try
                    {
                        IdentityClientAPI.ProcessLogoutResponseFromIdentity(formDataList, identitySettings);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Failed to process Identity logout response. Ignoring ...");
                    }
                }
                else if (samlSettings is { Enabled: true })
                {
                    try
                    {
                        SAMLClientAPI.ProcessLogoutResponseFromIdP(formDataList, samlSettings);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Failed to process Identity logout response. Ignoring ...");
                    }
                }

                // The login URL is absolute, built from the request authority, unlike the relative
                // redirects in LogoutInternalAsync.
                string domainName = new Uri(UriHelper.GetDisplayUrl(Request)).GetLeftPart(UriPartial.Authority);
                return Redirect(new Uri(domainName + "/Connect/login").ToString());
            }

            Log.Debug("IDP logout request");
            string contentResult = null;

            int? userId = 0;// if TokenUser is null then no connect token will present - use userid or whatever invalid value to trigger Identity logout notification

            if (identitySettings.Enabled)
            {
                try
                {
                    // The user to notify is looked up from the parsed session index and issuer.
                    // Only the identity-server branch does this lookup, so a SAML logout request
                    // keeps userId 0.
                    DataStructures.Authentication.IdpLogoutRequestProcessedDto parsedLogoutRequest = IdentityClientAPI.ProcessLogoutRequestFromIdentity(formDataList, identitySettings, verboseLogging);

                    contentResult = parsedLogoutRequest.NoJsHtml;
                    Log.Debug("Result is " + contentResult);
                    Log.Debug("Get userId for session " + parsedLogoutRequest.SessionIndex);
                    userId = await SecurityService.GetSecurityUserIdByIdpSessionIndexOnLogoutAsync(DatabaseContext, parsedLogoutRequest.SessionIndex, parsedLogoutRequest.Issuer);
                    Log.Debug($"userId is {userId}");
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to process Identity logout request.");
                }

            }
            else if (samlSettings is { Enabled: true })
            {
                try
                {
                    DataStructures.Authentication.IdpLogoutRequestProcessedDto parsedLogoutRequest = SAMLClientAPI.ProcessLogoutRequestFromIdp(formDataList, samlSettings, verboseLogging);
                    contentResult = parsedLogoutRequest.NoJsHtml;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to process SAML logout request.");
                }
            }

            // The lookup may return null, in which case 0 is used, the same value the SAML branch
            // keeps.
            userId ??= 0;
            Log.Debug($"User id used in Identity Logout is {userId}");
            // The browser notification is sent in every logout-request path, including when
            // parsing failed. The provider's HTML is then returned as the body.
            BrowserNotificationService.SendSimpleNotificationToUser(BrowserNotificationType.LogoutRequestedFromIdentity, userId.Value);

            Response.Headers.ContentType = "text/html";
            return Content(contentResult);
        }

        /// <summary>
        /// SAML endpoint for Logout that does not require initiation from ConnectUI.
        /// </summary>
        /// <param name="samlResponse"></param>
        /// <param name="samlRequest"></param>
        /// <returns></returns>
        [OpenApiIgnore]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.Found, typeof(ErrorView), Description = "To login page")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("api/samllogout")]
        [HttpGet]
        [AllowAnonymous]
        [PublicApiMethod("identity")]
        public async Task<IActionResult> SamlLogoutAsync([FromQuery] string samlResponse = "", [FromQuery] string samlRequest = "")
        {
            // GET variant for providers that send the logout message in the query string instead
            // of a form field. Only the SAML configuration is consulted; the identity server is
            // not involved here.
            IdentitySettings samlSettings = await IdentityDatabaseService
                .GetActiveIDPSettingsByTypeAsync(DatabaseContext, IDPSource.Saml);

            Log.Debug("clearing connecttoken cookie");
            CookieHelper.ClearTokenCookie(Response, Request);

            if (TokenUser != null)
            {
                AuditLoggingService.UserLogout(TokenUser.UserId, samlSettings);
            }

            // A non-empty samlResponse takes priority. samlRequest is examined only when
            // samlResponse is empty or missing.
            bool responseLogout = !string.IsNullOrEmpty(samlResponse);

            List<KeyValuePair<string, StringValues>> formDataPairs = [];

            if (responseLogout)
            {
                // Logout triggered from SAML
                if (samlSettings is { Enabled: true })
                {
                    try
                    {
                        // The query value is base64 of raw DEFLATE data, as in the SAML
                        // HTTP-Redirect binding. It is inflated and base64-encoded again and
                        // stored under the form field names, with an empty RelayState, so the same
                        // client API that handles posted forms can process it.
                        byte[] b = Convert.FromBase64String(samlResponse);

                        string inflatedResponse = Convert.ToBase64String(new DeflateFileCompressor().DecompressBytesIntoBytes(b));

                        formDataPairs
                            .Add(new KeyValuePair<string, StringValues>("SAMLResponse",
                                new StringValues(inflatedResponse)));

                        formDataPairs.Add(new KeyValuePair<string, StringValues>("RelayState", new StringValues(String.Empty)));

                        Log.Debug("IDP logout response");
                        SAMLClientAPI.ProcessLogoutResponseFromIdP(formDataPairs, samlSettings);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Failed to process Identity logout response. Ignoring ...");
                    }
                }

                string domainName = new Uri(UriHelper.GetDisplayUrl(Request)).GetLeftPart(UriPartial.Authority);
                return Redirect(new Uri(domainName + "/Connect/login").ToString());
            }

            // A logout request is processed only when SAML is enabled. If SAML is disabled, or any
            // step below throws, the browser is redirected to the login page instead of receiving
            // provider HTML.
            if (samlSettings is { Enabled: true })
            {
                try
                {
                    byte[] b = Convert.FromBase64String(samlRequest);
                    string inflatedResponse = Convert.ToBase64String(new DeflateFileCompressor().DecompressBytesIntoBytes(b));

                    formDataPairs
                        .Add(new KeyValuePair<string, StringValues>("SAMLRequest",
                            new StringValues(inflatedResponse)));

                    formDataPairs.Add(new KeyValuePair<string, StringValues>("RelayState", new StringValues(String.Empty)));

                    Log.Debug("IDP logout request");
                    bool verboseLogging = FeatureToggleService.TestFeatureEnabled(DatabaseContext, FeatureToggleEnum.ExtraIDPLogging, 10000);

                    DataStructures.Authentication.IdpLogoutRequestProcessedDto resultDto = SAMLClientAPI.ProcessLogoutRequestFromIdp(formDataPairs, samlSettings, verboseLogging);

                    Response.Headers.ContentType = "text/html";
                    Log.Debug("Result is " + resultDto.NoJsHtml);

                    Log.Debug("Get userId for session " + resultDto.SessionIndex);

                    int? userId = 0;// if TokenUser is null then no connect token will present - use userid or whatever invalid value to trigger Identity logout notification
                    userId = await SecurityService.GetSecurityUserIdByIdpSessionIndexOnLogoutAsync(DatabaseContext, resultDto.SessionIndex, resultDto.Issuer);
                    Log.Debug($"userId is {userId}");
                    // Unlike IDPLogoutAsync, no notification is sent when the session index does
                    // not resolve to a user.
                    if (userId is not null)
                    {
                        BrowserNotificationService.SendSimpleNotificationToUser(BrowserNotificationType.LogoutRequestedFromIdentity, userId.Value);
                    }

                    return Content(resultDto.NoJsHtml);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to process SAML logout request.");
                }
            }

            // Fallback for a disabled SAML configuration or a failed request: the browser is sent
            // to the login page.
            string connectDomainName = new Uri(UriHelper.GetDisplayUrl(Request)).GetLeftPart(UriPartial.Authority);
            return Redirect(new Uri(connectDomainName + "/Connect/login").ToString());
        }

        /// <summary>
        /// List all available SAML settings.
        /// </summary>
        /// <returns></returns>
        [ConnectAuthorize]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<SAMLSettingsView>), Description = "Generic SAML IDP Settings")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("api/saml-settings")]
        [HttpGet]
        public async Task<IActionResult> GetSamlSettingsAsync(
            [FromQuery] string sortProperty = null,
            [FromQuery] bool sortAsc = true,
            [FromQuery] int skip = 0,
            [FromQuery] int take = 100)
        {
            // Sorting and paging are delegated to SAMLService. The body carries only the requested
            // page; for example, skip=100&take=50 returns items 101 to 150. The total-count header
            // carries the unpaged count.
            PaginatedItems<SAMLSettingsView> samlSettingsViews = await SAMLService
                .GetAllSamlSettingsAsync(DatabaseContext, sortProperty, sortAsc, skip, take)
                .ConfigureAwait(false);
            ObjectResult result = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, samlSettingsViews.Items);
            Response.Headers.Add("total-count", samlSettingsViews.TotalCount.ToString());
            return result;
        }

        /// <summary>
        /// Gets Identity settings.
        /// </summary>
        /// <returns></returns>
        [ConnectAuthorize]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IdentitySettingsView), Description = "Identity Settings")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("api/identitysettings")]
        [HttpGet]
        public async Task<IActionResult> IDPSettingsAsync()
        {
            // Returns the identity-server settings view assembled by IdentityService.
            IdentitySettingsView view = await IdentityService.GetSettingsAsync(DatabaseContext);
            return Ok(view);
        }

        /// <summary>
        /// Registers and saves new SAML settings as disabled.
        /// </summary>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Update, PermissionTypes.UserSecurity, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "If the settings are invalid or the name is not unique")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("api/saml-settings")]
        [HttpPost]
        public async Task<IActionResult> SaveSamlSettingsAsync([FromBody] SAMLSettingsView samlSettingsView)
        {
            // LoginAsync acts on SAML settings only when they are enabled, so a configuration
            // registered here does not affect browser login until it is enabled.
            await SAMLService.RegisterAndSaveSettingsAsDisabledAsync(DatabaseContext, samlSettingsView);
            return Ok();
        }

        /// <summary>
        /// Registers the Identity Server settings and saves them.
        /// </summary>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(string), Description = "Identity Settings")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("api/identitysettings")]
        [HttpPost]
        public async Task<IActionResult> IDPSettings2Async([FromBody] IdentitySettingsView identitySettingsView)
        {
            // Registers and stores identity-server settings in one service call. Unlike the SAML
            // variant, nothing here forces them to be disabled.
            await IdentityService.RegisterAndSaveSettingsAsync(DatabaseContext, identitySettingsView);
            return Ok();
        }

        /// <summary>
        /// Updates the details of saml settings.
        /// </summary>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Update, PermissionTypes.UserSecurity, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid SAML settings Id")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("api/saml-settings/update")]
        [HttpPut]
        public async Task<IActionResult> UpdateSamlSettingsAsync([FromQuery] int samlSettingsId, [FromBody] SAMLSettingsView samlSettingsView)
        {
            // The id comes from the query and the new values from the body. The success log is
            // written only if the service call returns without throwing.
            await SAMLService.UpdateSamlSettingsAsync(DatabaseContext, samlSettingsId, samlSettingsView);
            Log.Information("Successfully updated SAML settings entry with Id = {SamlSettingsId}.", samlSettingsId);
            return Ok();
        }

        /// <summary>
        /// Delete the details of saml settings and its corresponding certificates.
        /// </summary>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Delete, PermissionTypes.UserSecurity, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid SAML settings Id")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("api/saml-settings")]
        [HttpDelete]
        public async Task<IActionResult> DeleteSamlSettingsAsync([FromQuery] int samlSettingsId)
        {
            // The service removes the settings entry together with its certificates. The log line
            // is reached only if the service call does not throw.
            await SAMLService.DeleteSamlSettingsAsync(DatabaseContext, samlSettingsId);
            Log.Information("Successfully deleted SAML settings entry with Id = {SamlSettingsId}.", samlSettingsId);
            return Ok();
        }

        /// <summary>
        /// Reads and populates SAML settings from file if it is valid.
        /// </summary>
        /// <param name="samlSettingsView"></param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Update, PermissionTypes.UserSecurity, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(SAMLSettingsView), Description = "Return the SAML settings view")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid SAML metadata URL")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("api/saml-settings/populate-from-file")]
        [HttpPost]
        public IActionResult PopulateSamlSettingsFromMetadataFile([FromBody] SAMLSettingsView samlSettingsView)
        {
            // Both populate endpoints call the same service method. The second argument, false
            // here and true in the populate-from-url endpoint, is the only difference between
            // them.
            SAMLSettingsView result = SAMLService.PopulateSamlSettingsFromMetadata(samlSettingsView, false);
            return Ok(result);
        }

        /// <summary>
        /// Reads and populates SAML settings from metadata url.
        /// </summary>
        /// <param name="samlSettingsView"></param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Update, PermissionTypes.UserSecurity, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(SAMLSettingsView), Description = "Return the SAML settings view")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid SAML metadata file")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("api/saml-settings/populate-from-url")]
        [HttpPost]
        public IActionResult PopulateSamlSettingsFromMetadataUrl([FromBody] SAMLSettingsView samlSettingsView)
        {
            // Same service call as the file variant, with true as the second argument.
            SAMLSettingsView result = SAMLService.PopulateSamlSettingsFromMetadata(samlSettingsView, true);
            return Ok(result);
        }

        /// <summary>
        /// Issues access tokens for the supported OAuth grant types.
        /// </summary>
        /// <returns></returns>
        [Microsoft.AspNetCore.Mvc.Route("token")]
        [Microsoft.AspNetCore.Mvc.Route("api/v1/token")]
        [HttpPost]
        [AllowAnonymous]
        [PublicApiMethod]
        [EnableRateLimiting("Authentication")]
        public async Task<IActionResult> Token()
        {
            // The body is read as raw text and parsed by KVPParser instead of using model binding,
            // so parameters are taken from the key/value text of the request body.
            KVPParser inputKvps;
            using (StreamReader reader = new(Request.Body))
            {
#pragma warning disable VSTHRD003
                var inputText = await reader
                    .ReadToEndAsync()
                    .ConfigureAwait(false);
#pragma warning restore VSTHRD003
                inputKvps = new KVPParser(inputText);
            }

            // HTTP Basic client authentication takes precedence over body parameters: the decoded
            // id:secret pair overwrites client_id and client_secret. For example, a header
            // carrying app:s1 sets client_id to app and client_secret to s1, whatever the body
            // said.
            if (AuthenticationHeaderValue.TryParse(Request.Headers.Authorization, out AuthenticationHeaderValue ahv) &&
                string.Compare(ahv.Scheme, "Basic", ignoreCase: true) == 0) //e.g. "Bearer" "Basic"
            {
                string basicAuthBase64Parm = ahv.Parameter;
                string[] basicAuthUn_Pw = Encoding.UTF8.GetString(Convert.FromBase64String(basicAuthBase64Parm)).Split(':');
                inputKvps.Set("client_id", basicAuthUn_Pw[0]);
                inputKvps.Set("client_secret", basicAuthUn_Pw[1]);
            }

            // refreshToken stays null for the password grant, so a new refresh token is created
            // further down. The refresh grant sets it to the presented token, and that same token
            // is returned again.
            string refreshToken = null;

            // licenseError only annotates the password-grant response: a missing, expired or
            // blocked license still yields a token, whereas the same states block browser IDP
            // login.
            ErrorCode? licenseError = null;
            var clientId = inputKvps.Get("client_id");

            // Dispatch uses the exact grant_type string. The password and refresh_token grants
            // fall through to the shared token issuing after the if chain, while token_exchange
            // and client_credentials return their own responses.
            var grant = inputKvps.Get("grant_type");
            Log.Debug("Grant type {Grant}", grant);
            SecurityUser user;
            // Resource Owner Password Credentials Grant
            // https://tools.ietf.org/html/rfc6749
            if (grant == "password")
            {
                // Each grant except token_exchange first checks the registered OAuth client. A
                // wrong id or secret gives 401 through TokenError; other failures give 400.
                if (!OAuthApiService.CheckClient(DatabaseContext, clientId, inputKvps.Get("client_secret")))
                {
                    Log.Debug("Client not registered. invalid_grant: client_id / secret not found");
                    return TokenError("invalid_grant", ErrorCode.SignInWrongClientIdOrSecret, "client_id, secret");
                }

                Log.Debug("Client appears valid.");

                // check user / password
                var password = inputKvps.Get("password");
                // The parsed media type excludes parameters, so
                // "application/x-www-form-urlencoded; charset=utf-8" still matches; the comparison
                // itself is case-sensitive. Decoding turns p%40ss+1 into p@ss 1.
                global::System.Net.Http.Headers.MediaTypeHeaderValue contentTypeHeaderValue = new(Request.Headers.ContentType);
                if (contentTypeHeaderValue.MediaType.Equals("application/x-www-form-urlencoded"))
                {
                    // decode the password if sent as urlencoded since systems are inconsistent in decoding spaces / plus signs.
                    password = WebUtility.UrlDecode(password);
                }

                // The result carries AuthenticationSucceeded, PasswordCheckSucceeded and the user
                // when one was found. The branches below choose the error from these values.
                var authenticationResult = await SecurityService.AuthenticateLocalUserAsync(
                    DatabaseContext,
                    inputKvps.Get("username"),
                    password).ConfigureAwait(false);

                // Use authentication result
                if (!authenticationResult.AuthenticationSucceeded)
                {
                    // Check if user is really locked out
                    if (authenticationResult.User is not null)
                    {
                        // A locked-out user is reported as locked out before any credential error.
                        // When LockedOutUntil is set, the remaining seconds, about 90 for a
                        // lockout ending 90 seconds from now, go into the error parameter as a
                        // decimal string.
                        if (authenticationResult.User.IsLockedOut)
                        {
                            if (authenticationResult.User.LockedOutUntil.HasValue)
                            {
                                string lockedOutSeconds =
                                    (authenticationResult.User.LockedOutUntil.Value - DateTimeOffset.UtcNow)
                                    .TotalSeconds.ToString();
                                Log.Debug(
                                    "invalid_grant. The user is locked out for {LockedOutSeconds} seconds.",
                                    lockedOutSeconds);
                                return TokenError(
                                    "invalid_grant",
                                    ErrorCode.SignInTemporaryLockedOutUserError,
                                    lockedOutSeconds);
                            }
                            Log.Debug("invalid_grant. The user is locked out.");
                            return TokenError("invalid_grant", ErrorCode.SignInLockedOutUserError, null);
                        }

                        // A user who is not locked out and whose password check passed, yet whose
                        // authentication failed, gets the same response as for a wrong password.
                        if (authenticationResult.PasswordCheckSucceeded)
                        {
                            Log.Debug("invalid_grant. The user name or password is incorrect.");
                            return TokenError(
                               "invalid_grant",
                               ErrorCode.SignInWrongCredentials,
                               "username, password",
                               passwordResetIsAllowed: IsPasswordResetAllowed());
                        }
                    }

                    // An unknown user and a wrong password produce the same response, including
                    // the passwordResetIsAllowed hint.
                    Log.Debug("invalid_grant. The user name or password is incorrect.");
                    return TokenError(
                        "invalid_grant",
                        ErrorCode.SignInWrongCredentials,
                        "username, password",
                        passwordResetIsAllowed: IsPasswordResetAllowed());
                }

                user = authenticationResult.User;

                // The disabled check runs only after a successful authentication, so only a caller
                // with valid credentials receives the disabled-user error.
                if (!user.IsEnabled)
                {
                    Log.Debug("invalid_grant. The user is disabled.");
                    return TokenError("invalid_grant", ErrorCode.SignInDisabledUserError,
                        nameof(user.IsEnabled));
                }

                // License problems are recorded in licenseError and logged as warnings, but they
                // do not stop the grant.
                License currentEnabledLicense = GetEnabledLicense();
                if (currentEnabledLicense == null)
                {
                    licenseError = ErrorCode.NoEnabledLicense;
                    Log.Warning("No enabled license found.");
                }
                else
                {
                    switch (currentEnabledLicense.Status)
                    {
                        case LicenseStatus.Active:
                            break;

                        case LicenseStatus.Expired:
                            licenseError = ErrorCode.LicenseExpired;
                            Log.Warning("Currently enabled license is expired.");
                            break;

                        case LicenseStatus.Blocked:
                            licenseError = ErrorCode.LicenseBlocked;
                            Log.Warning("Currently enabled license is blocked by DRATAVO.");
                            break;

                        default:
                            licenseError = ErrorCode.UnknownLicenseStatus;
                            Log.Warning("Unknown license state.");
                            break;
                    }
                }

                // Without an accepted EULA the token is refused unless acceptEulaTemporarily is
                // exactly "true". The refusal also carries licenseError.
                if (!LicenseDatabaseService.GetProductInformation(DatabaseContext).EulaAccepted)
                {
                    // bypass the ActionFilter since it also checks the token - we are only interested in atcionFilter'ing if returning a token
                    if (inputKvps.Get("acceptEulaTemporarily") == "true")
                    {
                        Log.Information("Eula not accepted. But allowing one-time token.");
                    }
                    else
                    {
                        Log.Error("Eula not accepted. Blocking Token API call.");
                        return TokenError("invalid_grant", ErrorCode.EulaNotAccepted, "eula", licenseError);
                    }
                }

                // A pending password change blocks the token with access_denied rather than
                // invalid_grant, so a client can tell this case apart from bad credentials.
                if (user.IsPasswordChangeRequired)
                {
                    Log.Debug("access_denied. The user is required to change password.");
                    return TokenError("access_denied", ErrorCode.SignInRequireChangePasswordError, nameof(user.IsPasswordChangeRequired), licenseError);
                }

                Log.Debug("issuing token...");
                // Login bookkeeping and the audit entry are written before roles are checked
                // below, so a user refused later for having no roles is still recorded as logged
                // in.
                await SecurityService.UpdateSecurityUserOnLogin(DatabaseContext, user.Id);
                AuditLoggingService.UserLogin(user.Id);
            }
            // Refresh Token Grant
            // https://tools.ietf.org/html/rfc6749#section-1.5
            else if (grant == "refresh_token")
            {
                if (!OAuthApiService.CheckClient(DatabaseContext, clientId, inputKvps.Get("client_secret")))
                {
                    Log.Debug("Client not registered. invalid_grant: client_id / secret not found");
                    return TokenError("invalid_grant", ErrorCode.SignInWrongClientIdOrSecret, "client_id, secret");
                }

                Log.Debug("Client appears valid.");

                // check refresh token
                ApiRefreshToken refreshTokenFromDb = OAuthApiService.GetRefreshToken(DatabaseContext, inputKvps.Get("refresh_token"));

                // An unknown refresh token is rejected without touching the cookie. The
                // expired-token and changed-permissions paths below also clear the cookie through
                // LogoutInternalAsync.
                if (refreshTokenFromDb is null)
                {
                    Log.Warning("refresh failed - provided refresh token not found");
                    return TokenError("invalid_grant", ErrorCode.SignInUnknownRefreshToken, "refresh_token");
                }

                if (!OAuthApiService.IsRefreshTokenValid(DatabaseContext, refreshTokenFromDb))
                {
                    Log.Warning("refresh failed - provided refresh token is expired");
                    // userInitiated is false, so LogoutInternalAsync skips provider logout and
                    // auditing and only clears the cookie. Its redirect result is discarded and
                    // the JSON error is returned instead.
                    await LogoutInternalAsync(false, null).ConfigureAwait(false);
                    return TokenError("invalid_grant", ErrorCode.SignInExpiredRefreshToken, "refresh_token");
                }

                // A refresh token is refused once the user's permissions have changed after its
                // CreationDate, so the caller must log in again with a password to obtain a new
                // token.
                if (!await SecurityService.CheckUserPermissionsAreUpToDate(DatabaseContext, refreshTokenFromDb.UserId, refreshTokenFromDb.CreationDate))
                {
                    Log.Warning("refresh failed - the user's permissions were changed after the token was created");
                    await LogoutInternalAsync(false, null).ConfigureAwait(false);
                    return TokenError("invalid_grant", ErrorCode.SignInPermissionsWereChanged, "refresh_token");
                }

                Log.Debug("refreshing...");
                // The user comes from the stored token, not from the request. The same refresh
                // token string is kept and returned, so it does not change on refresh.
                user = refreshTokenFromDb.User;
                refreshToken = refreshTokenFromDb.RefreshToken;
            }
            else if (grant == "token_exchange")
            {
                // Validate with client credentials
                IdentitySettings scimSettings = await IdentityDatabaseService.GetSettingsAsync(DatabaseContext, IDPSource.DRATAVO_Identity).ConfigureAwait(false);
                // token_exchange authenticates against the SCIM client id and secret stored in the
                // identity-server settings, not against the OAuth client table. A mismatch returns
                // the same 401 as a wrong OAuth client.
                if (clientId != scimSettings.ScimClientId
                    || inputKvps.Get("client_secret") != scimSettings.ScimClientSecret)
                {
                    Log.Debug("SCIM Client not valid. stored: {IdentitySettingsScimClientId}  received: {ClientId}", scimSettings.ScimClientId, clientId);
                    return TokenError("invalid_grant", ErrorCode.SignInWrongClientIdOrSecret, "client_id, secret");
                }

                // validate with encryption cert and issuer signing cert
                var samlAssertionToken = inputKvps.Get("subject_token");
                // The SP encryption certificate decrypts the subject token and the provider
                // signing certificate verifies it. Both are read from base64 strings in the
                // settings.
                X509Certificate2 encryptionCertificate = new(Convert.FromBase64String(scimSettings.CertificateBase64)); // SP encryption cert
                X509Certificate2 issuerSigningCertificate = new(Convert.FromBase64String(scimSettings.IDPSigningCertificateBase64));
                var validator = new JwtSecurityTokenHandler();
                // The subject token must be addressed to SamlIdpDelegate.CONNECTENTITYID, issued
                // by the configured EntityId, unexpired, and signed by the issuer signing key.
                var validationParams = new TokenValidationParameters()
                {
                    ValidateAudience = true,
                    ValidAudience = SamlIdpDelegate.CONNECTENTITYID,
                    ValidateIssuer = true,
                    ValidIssuer = scimSettings.EntityId,
                    ValidateLifetime = true,
                    ValidateIssuerSigningKey = true,
                    TokenDecryptionKey = new X509SecurityKey(encryptionCertificate),
                    IssuerSigningKey = new X509SecurityKey(issuerSigningCertificate)
                };

                // JwtSecurityTokenHandler.ValidateToken throws when any check fails. Nothing here
                // catches the exception, so a rejected subject token ends the request with the
                // exception instead of a TokenError response.
                validator.ValidateToken(samlAssertionToken, validationParams, out _);

                // At this point SCIM is authenticated with both client-credentials and the subject token
                Log.Debug("SCIM token request accepted. Creating TokenUser.");

                // The SCIM token has user id 0, is flagged IsScim and gets the OAuth access
                // lifetime. No refresh token or cookie is issued for it.
                TokenUser tokenUser = new(0, false, MSParameterInfo.OauthAccessTokenLifetimeSeconds);
                tokenUser.IsScim = true;
                var responseToken = new
                {
                    access_token = JwtService.CreateJwt(tokenUser, SamlIdpDelegate.CONNECTENTITYID),
                    token_type = "bearer",
                    expires_in = MSParameterInfo.OauthAccessTokenLifetimeSeconds
                };

                // The no-cache headers keep intermediaries from storing the token response; every
                // successful token response in this method sets them.
                Response.Headers.Add("cache-control", "no-cache");
                Response.Headers.Add("pragma", "no-cache");
                return Ok(responseToken);
            }
            // Client Credentials Grant
            // https://tools.ietf.org/html/rfc6749#section-4.4
            else if (grant == "client_credentials")
            {
                if (!OAuthApiService.CheckClient(DatabaseContext, clientId, inputKvps.Get("client_secret")))
                {
                    Log.Error("Client not registered. invalid_grant: client_id / secret not found");
                    return TokenError("invalid_grant", ErrorCode.SignInWrongClientIdOrSecret, "client_id, secret");
                }

                (var accessMap, _, _) = await SecurityService.GetAllPermissionAccessMappingsForApiClientAsync(DatabaseContext, clientId).ConfigureAwait(false);
                // A client whose permission map is empty is refused with SignInInvalidGrant.
                if (accessMap.Count == 0)
                {
                    Log.Error("Client does not have any permission. Not valid for grant_type = client_credentials");
                    return TokenError("invalid_grant", ErrorCode.SignInInvalidGrant, "client_id, secret");
                }
                string agentId = null;

                // Only the exact scope CloudLinkAgent triggers the agent lookup. The ClaId found
                // for this client id, or null, is passed to CreateJwt.
                if ("CloudLinkAgent".Equals(inputKvps.Get("scope")))
                {
                    agentId = (await CloudLinkDatabaseService.GetCloudLinkAgentByClientIdAsync(DatabaseContext, clientId).ConfigureAwait(false))?.ClaId;
                }

                // The client token has user id 0, carries the client id and is marked IsLocal.
                // Like the SCIM token, it gets neither a refresh token nor a cookie.
                TokenUser clientUser = new(0, false, MSParameterInfo.OauthAccessTokenLifetimeSeconds);
                clientUser.ClientId = clientId;
                clientUser.IsLocal = true;

                var responseToken = new
                {
                    access_token = JwtService.CreateJwt(clientUser, agentId),
                    token_type = "bearer",
                    expires_in = MSParameterInfo.OauthAccessTokenLifetimeSeconds
                };
                Response.Headers.Add("cache-control", "no-cache");
                Response.Headers.Add("pragma", "no-cache");
                return Ok(responseToken);
            }
            else
            {
                // Any other grant_type, including a missing one, ends here with SignInInvalidGrant
                // and the parameter grant_type.
                Log.Error("invalid grant type. Use password or refresh_token");
                return TokenError("invalid_grant", ErrorCode.SignInInvalidGrant, "grant_type");
            }

            // Only the password and refresh_token grants reach this point. LDAP users with an
            // external id are synchronised with the directory before the user view is read.
            await RefreshUserInfoFrom3rdPartyIDPsAsync(user);

            UserView userView = await SecurityService.GetUserByUserId(DatabaseContext, user.Id).ConfigureAwait(false);
            // A user with no roles passes only when a default role is configured, and the role
            // name is added to the in-memory view only. Without a default role the grant ends with
            // access_denied and SignInNoRoles.
            if (userView.RoleNames.Count == 0)
            {
                var defaultRoleConfig = SettingsService.GetDefaultRoleConfigView(DatabaseContext);
                if (defaultRoleConfig?.DefaultRoleId != null)
                {
                    var defaultRoleId = defaultRoleConfig.DefaultRoleId.Value;

                    Log.Information("Local user has no roles. Will assign the default role with Id: {DefaultRoleId}", defaultRoleId);

                    SecurityRole role = SecurityService.GetRoleById(DatabaseContext, defaultRoleId);
                    if (role != null)
                    {
                        userView.RoleNames.Add(role.Name);

                        Log.Information(" added default role {DefaultRoleName}", role.Name);
                    }
                }
                else
                {
                    Log.Information("Local user has no roles and no default role is defined. User access denied.");
                    return TokenError("access_denied", ErrorCode.SignInNoRoles, "role");
                }
            }

            // A password grant gets a new GUID refresh token, stored for this user and client. A
            // refresh grant skips this and returns the token it presented.
            if (string.IsNullOrEmpty(refreshToken))
            {
                refreshToken = Guid.NewGuid().ToString();
                OAuthApiService.StoreRefreshToken(DatabaseContext, user.Id, clientId, refreshToken, refreshToken);
            }

            var tokenLifeTimeInSeconds = MSParameterInfo.OauthAccessTokenLifetimeSeconds;

            // The access token uses the OAuth access lifetime from MSParameterInfo and passes true
            // as the second constructor argument, where the IDP login passes false.
            TokenUser userToken = new(user.Id, true, tokenLifeTimeInSeconds);
            userToken.ClientId = clientId;

            string token = JwtService.CreateJwt(userToken);

            var tokenView = new
            {
                access_token = token,
                token_type = "bearer",
                expires_in = tokenLifeTimeInSeconds,
                refresh_token = refreshToken,
                licenseError
            };

            Response.Headers.Add("cache-control", "no-cache");
            Response.Headers.Add("pragma", "no-cache");

            // The token is also set as a cookie with the same lifetime as expires_in, in addition
            // to being returned in the JSON body.
            CookieHelper.SetTokenCookie(Response, Request, token, tokenLifeTimeInSeconds);

            return Ok(tokenView);
        }

        /// <summary>
        /// Sends the user feedback by email.
        /// </summary>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors during the sending such as email server is not reachable")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid email feedback form or email configuration")]
        [Microsoft.AspNetCore.Mvc.Route("api/user-feedback")]
        [HttpPost]
        [ConnectAuthorize]
        public async Task<IActionResult> SendUserFeedback([FromBody] EmailFeedbackView emailFeedbackView)
        {
            // The sender is identified by the user id from the caller's token, not from the
            // request body. The call is awaited, so failures from the email service propagate out
            // of the action.
            int userId = TokenUser.UserId;
            await EmailService.SendUserFeedbackEmailSynchronouslyAsync(userId, emailFeedbackView);
            return Ok();
        }

        /// <summary>
        /// Changes the authentication options.
        /// </summary>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system error")]
        [Microsoft.AspNetCore.Mvc.Route("api/system/authentication-options")]
        [HttpPut]
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Update)]
        public async Task<IActionResult> ChangeAuthenticationOptions([FromBody] AuthenticationOptionsView options)
        {
            // The options are passed to AuthenticationOptionsService as received; this action does
            // no checks of its own.
            await AuthenticationOptionsService.ChangeAuthenticationOptionsAsync(DatabaseContext, options);
            return Ok();
        }

        /// <summary>
        /// Gets the current authentication options.
        /// </summary>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(AuthenticationOptionsView), Description = "Current authentication options")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system error")]
        [Microsoft.AspNetCore.Mvc.Route("api/system/authentication-options")]
        [HttpGet]
        [ConnectAuthorize]
        public async Task<AuthenticationOptionsView> GetAuthenticationOptions()
        {
            return await AuthenticationOptionsService.GetAuthenticationOptionsAsyn(DatabaseContext);
        }

        /// <summary>
        /// Builds the OAuth-style error body. The error field holds the OAuth code,
        /// error_description holds the ErrorView serialized to a string rather than a nested
        /// object, and licenseError and passwordResetIsAllowed are included as given.
        /// SignInWrongClientIdOrSecret yields 401 and every other error code yields 400.
        /// </summary>
        private static IActionResult TokenError(string tokenError, ErrorCode errorCode, string parameter, ErrorCode? licenseError = null, bool? passwordResetIsAllowed = null)
        {
            var errorView = JsonSerializer.Serialize(new ErrorView { ErrorCode = errorCode, Parameter = parameter }, JsonSerializerUtilities.DefaultOptions);
            var statusCode = errorCode == ErrorCode.SignInWrongClientIdOrSecret ? HttpStatusCode.Unauthorized : HttpStatusCode.BadRequest;

            return new JsonResult(new { error = tokenError, error_description = errorView, licenseError, passwordResetIsAllowed })
            {
                StatusCode = (int)statusCode
            };
        }

        /// <summary>
        /// Returns the enabled license, or null when none is enabled; both callers treat null as
        /// NoEnabledLicense.
        /// </summary>
        private License GetEnabledLicense()
        {
            return LicenseDatabaseService.GetEnabledLicenseInfo(DatabaseContext);
        }

        /// <summary>
        /// Copies the posted form into a list of pairs in enumeration order. All values of a
        /// repeated key stay together in one StringValues.
        /// </summary>
        private List<KeyValuePair<string, StringValues>> GetListFromForm(IFormCollection formDataCollection)
        {
            var formDataList = new List<KeyValuePair<string, StringValues>>();

            foreach (KeyValuePair<string, StringValues> pair in formDataCollection)
            {
                formDataList.Add(new KeyValuePair<string, StringValues>(pair.Key, pair.Value));
            }

            // With the feature toggle on, every posted key and value is logged at Information
            // level, including the raw SAML payload fields.
            bool verboseLogging = FeatureToggleService.TestFeatureEnabled(
                DatabaseContext,
                FeatureToggleEnum.ExtraIDPLogging,
                10000);

            if (verboseLogging)
            {
                Log.Information("{Count} values in formData:", formDataList.Count);
                foreach (KeyValuePair<string, StringValues> pair in formDataList)
                {
                    Log.Information(" Key: {Key} Value: {Value}", pair.Key, pair.Value);
                }
            }

            return formDataList;
        }


        /// <summary>
        /// Gets list of root certificates.
        /// </summary>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.CertificateManagement, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<CertificateInfoView>),
            Description = "On success, return list of root certificates")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView),
            Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("api/system/display-certificates")]
        [HttpGet]
        public IActionResult GetRootCertificatesInfo(
            [FromQuery] string sortProperty = null,
            [FromQuery] bool sortAsc = true,
            [FromQuery] int skip = 0,
            [FromQuery] int take = 100)
        {
            // Paging and sorting are done by certificateService. The body holds the page and the
            // total-count header holds the full count, as in GetSamlSettingsAsync.
            PaginatedItems<CertificateInfoView> allViews =
                certificateService.GetRootCertificatesInfo(DatabaseContext, sortProperty, sortAsc, skip, take);

            ObjectResult result =
                ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, allViews.Items);
            Response.Headers.Add("total-count", allViews.TotalCount.ToString());
            return result;
        }

        /// <summary>
        /// Creates and gets certificate for import on 3rd party machine.
        /// </summary>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.CertificateManagement, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(HttpResponseMessage),
            Description = "On success, return certificate file")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView),
            Description = "Null query parameter.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView),
            Description = "Invalid query parameter.")]
        [SwaggerResponse(HttpStatusCode.Forbidden, typeof(ErrorView),
            Description = "Authorization denied.")]
        [SwaggerResponse(HttpStatusCode.ServiceUnavailable, typeof(ErrorView),
            Description = "SQL Server is unavailable.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView),
            Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("api/system/download-certificate")]
        [HttpPost]
        [PublicApiMethod("cloud team")]
        public async Task<IActionResult> DownloadCertificate([FromBody] CertificateDescription certificateDescription)
        {
            // The stream is rewound because FileStreamResult copies from the current position.
            // FileStreamResult also disposes the stream after writing the response.
            MemoryStream stream = await certificateService
                .GetCertificateDataStream(
                    DatabaseContext,
                    certificateDescription)
                .ConfigureAwait(false);
            stream.Seek(0, SeekOrigin.Begin);
            return File(stream, "application/zip", "certificate.zip");
        }

        /// <summary>
        /// Generates a new root certificate for Connect, including for the database and messaging service.
        /// </summary>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(HttpResponseMessage),
            Description = "On success, return the zip with the certificate .pfx and password .ket")]
        [SwaggerResponse(HttpStatusCode.Forbidden, typeof(ErrorView),
            Description = "Authorization denied.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView),
            Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("api/system/generate-root-certificate")]
        [HttpPost]
        [ConnectAuthorize(PermissionTypes.CertificateManagement, FunctionPermissions.Create)]
        public async Task<IActionResult> GenerateRootCertificateAsync(
            [FromBody] RootCertificateGenerateRequest generateRequest)
        {
            // Same rewind-and-return pattern as DownloadCertificate, with the zip produced by
            // GenerateRootCertificateAsync.
            MemoryStream stream = await certificateService
                .GenerateRootCertificateAsync(
                    DatabaseContext,
                    generateRequest)
                .ConfigureAwait(false);
            stream.Seek(0, SeekOrigin.Begin);
            return File(stream, "application/zip", "certificate.zip");
        }

        /// <summary>
        /// Gets platform components with 3rd party certificates.
        /// </summary>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.CertificateManagement, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(string[]),
            Description = "On success, return the list of components with 3rd party certificates")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView),
            Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("api/system/components-certificates-3rd-party")]
        [HttpGet]
        public async Task<IActionResult> GetComponentsWith3rdPartyCertificatesAsync()
        {
            // Only the AllWithExternalCertificates list of the service result is used, converted
            // to enum names. The v2 endpoint below returns the whole view instead.
            IReadOnlyList<ComponentType> components =
                (await certificateService.GetComponentsWithExternalCertificatesAsync(DatabaseContext)
                    .ConfigureAwait(false)).AllWithExternalCertificates;
            ObjectResult response = ControllerResponseHelper.CreateResponse(
                Request,
                HttpStatusCode.OK,
                components.Select(x => x.ToString()));
            Response.Headers.Add("total-count", components.Count.ToString());

            return response;
        }

        /// <summary>
        /// Gets platform components with 3rd party certificates.
        /// </summary>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.CertificateManagement, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ComponentWithExternalCertificatesView),
            Description = "On success, return the list of components and corresponding third party certificates")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView),
            Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("api/system/components-with-third-party-certificates-v2")]
        [HttpGet]
        public async Task<IActionResult> GetComponentsWithThirdPartyCertificatesV2Async()
        {
            ComponentWithExternalCertificatesView componentWithExternalCertificatesView = await certificateService
                .GetComponentsWithExternalCertificatesAsync(DatabaseContext)
                .ConfigureAwait(false);

            return ControllerResponseHelper.CreateResponse(
                Request,
                HttpStatusCode.OK,
                componentWithExternalCertificatesView);
        }

        /// <summary>
        /// Gets if the system certificate update is running.
        /// </summary>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.CertificateManagement, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(bool),
            Description = "On success, return flag indicating if system certificate update is running")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView),
            Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("api/system/root-certificate-update-running")]
        [HttpGet]
        public IActionResult RootCertificateUpdateRunning()
        {
            // Reports the inverse of CanRunCertificateActionForUser: true means a certificate
            // action cannot be started right now.
            bool running = !certificateService.CanRunCertificateActionForUser();
            return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, running);
        }


        /// <summary>
        /// Deploy/validate a root certificate
        /// </summary>
        /// <remarks>
        /// If controller is alerady in "deploy" state, validation request wil not be blocked.
        /// This behavior is intended since the times of validation request collision are small and,
        /// as a rule, clients do not expect actual deploy to success.
        /// </remarks>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.CertificateManagement, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(CertificateItemValidationResult),
            Description = "On success, return ConnectCertificateDeployValidationResult")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView),
            Description = "Invalid certificate file")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView),
            Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("api/system/import-root-certificate")]
        [DisableFormValueModelBinding]
        [HttpPost]
        public async Task<IActionResult> ImportRootCertificateAsync()
        {
            // Import and validation share ImportRootCoreAsync; this endpoint passes validateOnly
            // as false.
            return await ImportRootCoreAsync(false).ConfigureAwait(false);
        }


        /// <summary>
        /// Deploy/validate a root certificate
        /// </summary>
        /// <remarks>
        /// If controller is alerady in "deploy" state, validation request wil not be blocked.
        /// This behavior is intended since the times of validation request collision are small and,
        /// as a rule, clients do not expect actual deploy to success.
        /// </remarks>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.CertificateManagement, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(CertificateItemValidationResult),
            Description = "On success, return ConnectCertificateDeployValidationResult")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView),
            Description = "Invalid certificate file")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView),
            Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("api/system/validate-root-certificate")]
        [DisableFormValueModelBinding]
        [HttpPost]
        public async Task<IActionResult> ValidateRootCertificateAsync()
        {
            // Same multipart handling as the import endpoint, with validateOnly set to true for
            // the service call.
            return await ImportRootCoreAsync(true).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the multipart body by hand; DisableFormValueModelBinding on both callers keeps
        /// form binding from consuming the body first. A section named CertificateDescription
        /// carries JSON, and every other section is treated as the certificate file.
        /// </summary>
        private async Task<IActionResult> ImportRootCoreAsync(bool validateOnly)
        {
            CertificateDescription certificateDescription = null;
            string fileName = null;

            // A request without form content fails with InvalidArgumentException before the body
            // is read.
            if (!Request.HasFormContentType)
            {
                Log.Error("Received invalid upload request");
                throw new InvalidArgumentException(ErrorCode.InvalidArgument, "Certificate File", "Request does not contain multipart/form-data");
            }

            // The boundary is taken from the Content-Type header with quotes removed, so
            // boundary="abc" yields abc.
            var boundary = HeaderUtilities.RemoveQuotes(
                MediaTypeHeaderValue.Parse(Request.ContentType).Boundary).Value;

            if (string.IsNullOrWhiteSpace(boundary))
                throw new InvalidDataException("boundry is shot");

            // MultipartReader reads sections in order directly from Request.Body, and each section
            // is processed before the next one is read.
            var reader = new MultipartReader(boundary, Request.Body);
            var stream = new MemoryStream();
            MultipartSection section;

            while ((section = await reader.ReadNextSectionAsync().ConfigureAwait(false)) != null)
            {
                // The section name is compared case-sensitively after stripping quotes, so a part
                // named certificatedescription is read as a file.
                if (string.Equals(section.GetContentDispositionHeader().Name.Value.Trim('"'), "CertificateDescription"))
                {
                    try
                    {
                        // A JSON error is logged and swallowed. certificateDescription then stays
                        // null, and the check after the loop rejects the request.
                        var data = await section.AsFormDataSection().GetValueAsync().ConfigureAwait(false);
                        certificateDescription = JsonSerializer.Deserialize<CertificateDescription>(data, JsonSerializerUtilities.DefaultOptions);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Could not extract CertificateDataView object for certificate import");
                    }
                }
                else
                {
                    // Every file section is appended to the same stream and fileName keeps the
                    // last name, so two file parts are concatenated under the second name.
                    var fileSection = section.AsFileSection();
                    await fileSection.FileStream.CopyToAsync(stream).ConfigureAwait(false);
                    fileName = fileSection.FileName;
                }
            }

            if (certificateDescription == null)
            {
                Log.Error("Invalid request content. CertificateDataView not present in the request");
                throw new InvalidArgumentException(ErrorCode.InvalidCertificateDataDescription, "CertificateDataView");
            }

            // An empty stream means no file part arrived, or only empty ones did.
            if (stream.Length == 0L)
            {
                Log.Error("Invalid request content. Certificate file not present in the request");
                throw new InvalidArgumentException(ErrorCode.InvalidCertificateFile, "CertificateFile");
            }

            // Type, protocol and component are set after deserialization, so any client-supplied
            // values for these three fields are replaced with root, Ssl and ManagementServer.
            certificateDescription.CertificateType = CertificateType.root;
            certificateDescription.Protocol = Protocol.Ssl;
            certificateDescription.Component = ComponentType.ManagementServer;

            // The stream is rewound before import because copying left its position at the end.
            stream.Seek(0, SeekOrigin.Begin);
            CertificateItemValidationResult result =
                await certificateService
                    .ImportCertificateAsync(
                        DatabaseContext,
                        stream,
                        fileName,
                        certificateDescription,
                        validateOnly)
                    .ConfigureAwait(false);
            
            return Ok(result);
        }

        /// <summary>
        /// Store API call for the Connect UI to map SAML IDP group to Connect roles
        /// </summary>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(HttpResponseMessage), Description = "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView),
            Description = "Invalid group")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView),
            Description = "Invalid roles")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView),
            Description = "Internal system errors.")]
        [Microsoft.AspNetCore.Mvc.Route("api/idp-group-to-roles")]
        [HttpPost]
        public async Task<IActionResult> GroupToRoles([FromBody] GroupToRolesView groupToRolesView)
        {
            // GroupID is an internal Connect group id. An unknown id returns a bare 400 without an
            // ErrorView.
            SecurityGroup connectGroup =
                await SecurityService.GetGroupByInternalIdAsync(DatabaseContext, groupToRolesView.GroupID)
                    .ConfigureAwait(false);
            if (connectGroup == null)
            {
                Log.Warning("Invalid group with id {GroupId}", groupToRolesView.GroupID);
                return BadRequest();
            }

            List<SecurityRole> connectRoles =
                SecurityService.GetRoles(DatabaseContext);
            // Every requested role id must exist: with roles 1, 2 and 3 in Connect, the list [2,
            // 5] fails because of 5. An empty RoleIDs list passes this check.
            if (groupToRolesView.RoleIDs
                .Where(roleID => connectRoles
                    .All(connectRole => connectRole.Id != roleID))
                .Any())
            {
                Log.Warning("Invalid roles provided");
                return BadRequest();
            }

            // The role ids are passed as given; whether existing links are replaced or kept is
            // decided by AssignRolesToGroupByRoleIdAsync.
            await SecurityService.AssignRolesToGroupByRoleIdAsync(DatabaseContext, connectGroup, groupToRolesView.RoleIDs).ConfigureAwait(false);

            return Ok();
        }

        /// <summary>
        /// Saves Frontend Logs as logs in Connect Backend(with [Frontend] tag to distinguish the logs on log viewer)
        /// </summary>
        /// <returns></returns>
        [ConnectAuthorize()]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid payload")]
        [Microsoft.AspNetCore.Mvc.Route("api/system/frontend-logs")]
        [HttpPost]
        public IActionResult SaveFrontEndLogs([FromBody] List<FrontendLogsView> feLogs)
        {
            // A null body gets 400. An empty list returns 200 and logs nothing.
            if (feLogs is null)
            {
                Log.Warning("received null logs");
                return BadRequest();
            }

            Log.Debug("Received {FeLogsCount} Frontend Logs", feLogs.Count);
            foreach (FrontendLogsView logsView in feLogs)
            {
                // Levels are matched case-sensitively in upper case, so "error" or "Warn" fall to
                // the default and are logged as Debug. Messages are passed as a property of a
                // fixed template, so their text is never parsed as a template.
                switch (logsView.Level)
                {
                    case "ERROR":
                    case "FATAL":
                        LogFE.Error("{Message}", logsView.Message);
                        break;

                    case "WARN":
                        LogFE.Warning("{Message}", logsView.Message);
                        break;

                    case "INFO":
                        LogFE.Information("{Message}", logsView.Message);
                        break;

                    default: // "DEBUG","TRACE","INFORMATION"
                        LogFE.Debug("{Message}", logsView.Message);
                        break;
                }
            }
            return Ok();
        }

        /// <summary>
        /// Send an email containing a link to reset password
        /// </summary>
        /// <returns></returns>
        [Microsoft.AspNetCore.Mvc.Route("api/system/reset-password-link-request")]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid request")]
        [HttpPost]
        [AllowAnonymous]
        public async Task<IActionResult> RequestPasswordResetLinkAsync([FromBody] ResetPasswordLinkRequestView requestViewData)
        {
            // The response has no body, so it reveals nothing about whether the user name exists
            // unless the service throws.
            await UserPasswordResetService.RequestPasswordResetLinkAsync(DatabaseContext, requestViewData.UserName).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Checks to make sure that the email link used to reset the password is still valid
        /// </summary>
        /// <returns></returns>
        [Microsoft.AspNetCore.Mvc.Route("api/system/reset-password-link-confirmation")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(string), Description = "On success, returns updated token")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid request")]
        [HttpPost]
        [AllowAnonymous]
        public async Task<IActionResult> ConfirmPasswordResetLinkAsync([FromBody] string requestToken)
        {
            // The link token arrives as a raw JSON string body, and the service's result is
            // returned unchanged.
            var result = await UserPasswordResetService.ConfirmPasswordResetLinkAsync(DatabaseContext, requestToken).ConfigureAwait(false);
            return Ok(result);
        }

        /// <summary>
        /// Validate the token and reset the user password.
        /// </summary>
        /// <returns></returns>
        [Microsoft.AspNetCore.Mvc.Route("api/system/reset-password-request")]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid request")]
        [HttpPost]
        [AllowAnonymous]
        public async Task<IActionResult> ResetPasswordAsync([FromBody] ResetPasswordRequestView resetPasswordRequest)
        {
            // The null-conditional handles a missing body. A null or blank token or password
            // returns 400 before the service is called.
            if (string.IsNullOrWhiteSpace(resetPasswordRequest?.ResetPasswordToken) ||
                string.IsNullOrWhiteSpace(resetPasswordRequest.NewPassword))
            {
                return BadRequest();
            }

            await UserPasswordResetService.ResetPasswordAsync(DatabaseContext, resetPasswordRequest.ResetPasswordToken, resetPasswordRequest.NewPassword).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Gets the LS address that the frontend needs to connect to through SignalR
        /// </summary>
        /// <returns></returns>
        [Microsoft.AspNetCore.Mvc.Route("api/system/logging-service/address")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(string), Description = "On success, returns current LS address")]
        [HttpGet]
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Read)]
        public async Task<IActionResult> GetLoggingServiceAddressAsync()
        {
            // Returns the configured address from MSParameterInfo without touching the database.
            string lsAddress = MSParameterInfo.LoggingServiceAddress;
            return Ok(lsAddress);
        }

        /// <summary>
        /// Class-scoped logger: in a static initializer, MethodBase.GetCurrentMethod() refers to
        /// the static constructor, whose DeclaringType is SystemController.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly ILogger LogFE = SerilogConfigHelper.FrontendLogger;// for Frontend logs
        /// <summary>
        /// Static, so all requests in the process share one scheduler; IDPLoginAsync uses it with
        /// the external user id as the key.
        /// </summary>
        private static IConcurrentAsyncScheduler<string, IActionResult> SamlRequestProcessorSynchronizer { get; } = ConcurrentAsyncScheduler.CreateWithCriticalSection<string, IActionResult>();

        /// <summary>
        /// Returns true only when local password reset is enabled in the access control policy and
        /// an enabled email server is configured. Otherwise it returns null, never false, so the
        /// token error carries either true or null.
        /// </summary>
        private bool? IsPasswordResetAllowed()
        {
            AccessControlPolicyConfigView accessControlPolicyConfigView = SettingsService.GetAccessControlPolicyConfig(DatabaseContext);
            EmailServerConfigView emailServerConfigView = SettingsService.GetEmailServerConfig(DatabaseContext);
            if (accessControlPolicyConfigView == null ||
                !accessControlPolicyConfigView.EnableLocalPasswordReset ||
                emailServerConfigView == null ||
                !emailServerConfigView.Enabled)
            {
                return null;
            }

            return true;
        }

        private async Task<bool> UserHasAnyAccessAsync(DefaultRoleConfigView defaultRoleConfigView, List<string> parsedGroups, SecurityUser securityUser, IDPSource source)
        {
            // Short-circuits in order of cost. A configured default role grants access without a
            // query. Next, any Connect group that has at least one role link and whose ExternalId
            // is among the parsed groups grants access. Finally, roles found for the user's
            // external id and source grant access. Example: with no default role, parsed groups
            // [A], and group A linked to one role, the result is true.
            return defaultRoleConfigView?.DefaultRoleId != null
                || await DatabaseContext.SecurityGroups.Join(
                    DatabaseContext.SecurityRoleGroup,
                    sg => sg.Id,
                    srg => srg.SecurityGroupId,
                    (sg, _) => new { sg.ExternalId })
                .AnyAsync(sg => parsedGroups.Contains(sg.ExternalId))
                || (await SecurityService.GetUserRolesByExternalIdAsync(DatabaseContext, securityUser.ExternalId, source)).Length > 0;
        }

        private async Task RefreshUserInfoFrom3rdPartyIDPsAsync(SecurityUser user)
        {
            // Only LDAP users with an external id are synchronised. Null users, local users and
            // any other source return without doing work. Sources are compared as the enum's
            // ToString text.
            if (user == null || user.Source == IDPSource.Local.ToString())
            {
                return;
            }

            if (user.Source == IDPSource.Ldap.ToString() && user.ExternalId != null)
            {
                await LdapService.SyncUserWithLdapAsync(DatabaseContext, user, true);
            }
        }
    }
}
