/*
 * Reads the "Api" section of the application configuration. It writes one hashtable holding the
 * API root, the HTTPS port and both token validity periods, keyed by the display names below.
 */
using System.Collections;
using System.Management.Automation;
using Dratavo.CloudLink.Administration;
using Dratavo.CloudLink.Common;
using Dratavo.CloudLink.Common.Config;

namespace Dratavo.CloudLink.PowerShell.Cmdlets
{
    [Cmdlet(VerbsCommon.Get, "CloudLinkApiSettings", SupportsShouldProcess = true)]
    [OutputType(typeof(string))]
    public sealed class GetCloudLinkApiSettings : BaseCmdlet
    {
        /// <summary>
        /// These strings become the hashtable keys the user sees, so renaming them changes the
        /// command's output.
        /// </summary>
        public const string ApiRoot = "ApiRoot";
        public const string Port = "Port";
        public const string UserTokenValidityPeriod = "User Token Validity Period";
        public const string ApiTokenValidityPeriod = "API Token Validity Period";

        protected override ExecutionResult Execute()
        {
            var apiSection = Context.GetAppConfig().FindSection<ApiSection>("Api");
            WriteObject(new Hashtable
            {
                [ApiRoot] = apiSection.ApiRoot.Value,
                [Port] = apiSection.HttpsPort.Value,
                [UserTokenValidityPeriod] = apiSection.UserTokenPeriod.Value,
                [ApiTokenValidityPeriod] = apiSection.ApiTokenPeriod.Value
            });

            // The result carries no message, so the hashtable is the only output.
            return ExecutionResult.Succeeded();
        }
    }
}
