/*
 * Exposes two POST endpoints, one to anonymize a user and one to purge a ticket, and hands each
 * straight to the injected privacy provider. Both actions follow one pattern: begin the trace,
 * await the provider, turn any exception into a failed result, end the trace and return. The class
 * carries the claim and license authorization attributes for SystemAdmin and an active license. It
 * inherits BasicController, overriding its PurgeTicket, and it also implements the privacy service
 * contract.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Web.Http;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.RestApi.Controllers;
using Dratavo.HelpDesk.Framework.RestApi.Security;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Service.Privacy.RestApi.Providers;
using Dratavo.HelpDesk.Service.Contracts.Privacy;
using log4net;

namespace Dratavo.HelpDesk.Service.Privacy.RestApi.Controllers
{
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "IDisposable is implemented correctly, this error is (incorrectly) triggered by inheritence")]
    [ExcludeFromCodeCoverage]
    [ClaimAuthorize("SystemAdmin", "true")]
    [LicenseAuthorize(LicenseStatus.Active)]
    [RoutePrefix("")]
    public class PrivacyController : BasicController, IPrivacyService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PrivacyController));
        [ExcludeFromCodeCoverage]
        public PrivacyController(IPrivacyProvider privacyProvider)
        {
            // Set only here and only read by the actions below; the container supplies the
            // provider instance.
            PrivacyProvider = privacyProvider;
        }

        private IPrivacyProvider PrivacyProvider { get; set; }

        /// <summary>
        /// The userId path segment binds to an int, so POST anonymizeUser/42 passes 42 to the
        /// provider.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Required for routing")]
        [HttpPost]
        [Route("anonymizeUser/{userId}")]
        public async Task<ResultModel> AnonymizeUser(int userId)
        {
            Log.TraceBegin();

            ResultModel result;
            try
            {
                result = await PrivacyProvider.AnonymizeUser(userId);
            }
            catch (Exception ex)
            {
                // Any exception from the provider becomes a failed result whose single reason is
                // the exception message, so the caller still gets a ResultModel; the full
                // exception text goes to the error log.
                result = new ResultModel{Success = false, Reasons = new []{ex.Message}};
                Log.Error(ex.ToString());
            }

            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Overrides the BasicController action, and the ticketId segment is passed through as an
        /// unchanged string.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Required for routing")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Need to use generic error catch since unhandled error will cause a not found error which is confusing at the client side")]
        [HttpPost]
        [Route("purgeticket/{ticketId}")]
        public override async Task<ResultModel> PurgeTicket(string ticketId)
        {
            Log.TraceBegin();

            ResultModel result;
            try
            {
                result = await PrivacyProvider.PurgeTicket(ticketId);
            }
            catch (Exception ex)
            {
                result = new ResultModel { Success = false, Reasons = new[] { ex.Message } };
                Log.Error(ex);
            }

            Log.TraceEnd();
            return result;
        }
    }
}
