/*
 * Gates API requests on the license state. Paths that IsIncludedPath flags true go straight on.
 * Every other request reads the enabled license from a fresh database context and is passed on
 * only when that license's status is Enabled. Any other outcome ends the pipeline with a 402
 * Payment Required JSON body carrying an ErrorCode that names the reason.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Serilog;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Database.Licensing;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.OwinMiddleware
{
    internal class LicenseCheckMiddleware
    {
        #region Fields
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly RequestDelegate next;

        private IMsDbContextFactory MsDbContextFactory { get; }

        private ILicenseDatabaseService LicenseDatabaseService { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="next">Next step</param>
        /// <param name="msDbContextFactory"></param>
        /// <param name="licenseDatabaseService"></param>
        public LicenseCheckMiddleware(RequestDelegate next, IMsDbContextFactory msDbContextFactory, ILicenseDatabaseService licenseDatabaseService)
        {
            this.next = next;
            MsDbContextFactory = msDbContextFactory;
            LicenseDatabaseService = licenseDatabaseService;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Main entry point
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public async Task Invoke(HttpContext context)
        {
            var requestPathString = context.Request.Path;
            // A true result here means the license check is skipped: "/api/devices" yields false
            // and is checked, while "/api/license" or "/index.html" yields true and passes
            // straight on.
            if (!IsIncludedPath(requestPathString))
            {
                // Used only for logging, so a path without a value still logs a readable
                // placeholder.
                var pathStringValue = requestPathString.HasValue ? requestPathString.Value : "NoPathValue";
                License licenseInfo;
                // The context is disposed right after the single lookup, before any response is
                // written or the next step runs, so it is not held across the rest of the
                // pipeline.
                using (var dbContext = MsDbContextFactory.CreateNewApplicationDbContext())
                {
                    licenseInfo = LicenseDatabaseService.GetEnabledLicenseInfo(dbContext);
                }

                // Having no enabled license at all is kept apart from a license whose status is
                // bad, and gets its own error code.
                if (licenseInfo == null)
                {
                    Log.Warning("No enabled license found. Blocking API call: {Url}", pathStringValue);
                    await GenerateErrorResult(context, HttpStatusCode.PaymentRequired, ErrorCode.NoEnabledLicense).ConfigureAwait(false);
                    return;
                }
                else if (licenseInfo.Status == LicenseStatus.Enabled)
                {
                    await next(context).ConfigureAwait(false);
                    return;
                }
                else if (licenseInfo.Status == LicenseStatus.Expired)
                {
                    Log.Error("Currently enabled license is expired. Blocking API call: {Url}", pathStringValue);
                    await GenerateErrorResult(context, HttpStatusCode.PaymentRequired, ErrorCode.LicenseExpired).ConfigureAwait(false);
                    return;
                }
                else if (licenseInfo.Status == LicenseStatus.Blocked)
                {
                    Log.Error("Currently enabled license is blocked by DRATAVO. Blocking API call: {Url}", pathStringValue);
                    await GenerateErrorResult(context, HttpStatusCode.PaymentRequired, ErrorCode.LicenseBlocked).ConfigureAwait(false);
                    return;
                }
                else
                {
                    // Catches any status value beyond the three handled above, so such a status
                    // blocks calls instead of letting them through.
                    Log.Error("Unknown license state. Blocking API call.");
                    await GenerateErrorResult(context, HttpStatusCode.PaymentRequired, ErrorCode.UnknownLicenseStatus).ConfigureAwait(false);
                    return;
                }
            }
            else
            {
                await next(context).ConfigureAwait(false);
            }
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Sets the status and JSON content type, then serializes an ErrorView holding only the
        /// error code; callers return right after, so the next step never runs for these requests.
        /// </summary>
        private static async Task GenerateErrorResult(HttpContext context, HttpStatusCode statusCode, ErrorCode errorCode)
        {
            var errorView = new ErrorView
            {
                ErrorCode = errorCode
            };

            context.Response.StatusCode = (int)statusCode;
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsJsonAsync(errorView).ConfigureAwait(false);
        }

        private static bool IsIncludedPath(PathString requestPathString)
        {
            // An empty path counts as exempt from the check.
            if (requestPathString == PathString.Empty)
            {
                return true;
            }

            var pathStringValue = requestPathString.Value;
            if (pathStringValue.StartsWith("/token"))
            {
                // process token requests
                return true;
            }
            // Anything outside "/api", such as static pages, is not license-checked.
            if (!pathStringValue.StartsWith("/api"))
            {
                // only process requests to "/api"
                return true;
            }
            // Under "/api" only these prefixes are exempt, compared ignoring case; it is a plain
            // prefix match, so "/api/system" also exempts a path like "/api/systemstatus", not
            // just its sub-paths.
            return new[]
            {
                "/api/docs", "/api/license", "/api/licenses", "/api/oauth", "/api/system", "/api/logout",
                "/api/identitylogin"
            }.Any(p => pathStringValue.StartsWith(p, StringComparison.OrdinalIgnoreCase));
        }
        #endregion
    }
}
