/*
 * Replaces the token signing certificate through the administration facade, passing a password and
 * a validity in days (730 by default). If a certificate already exists, the user must confirm
 * unless -Force is given. No log arguments are added, so audit lines show only the command name.
 */
using System.Linq.Expressions;
using System.Management.Automation;
using Dratavo.CloudLink.Administration;
using Dratavo.CloudLink.Common;
using Dratavo.CloudLink.Common.Config;

namespace Dratavo.CloudLink.PowerShell.Cmdlets
{
    [Cmdlet(VerbsCommon.Set, "CloudLinkTokenSigner", SupportsShouldProcess = true)]
    public sealed class SetCloudLinkTokenSigner : ModifyingCmdlet
    {
        private const int DefaultCertificateValidityPeriodDays = 730;

        [Parameter(Position = 0, Mandatory = true)]
        public string Password { get; set; }

        /// <summary>
        /// Not validated here, so 0 or a negative count reaches the facade unchanged.
        /// </summary>
        [Parameter(Position = 1, Mandatory = false)]
        public int ValidityPeriodDays { get; set; } = DefaultCertificateValidityPeriodDays;

        [Parameter]
        public SwitchParameter Force { get; set; }

        protected override ExecutionResult ExecuteWrite()
        {
            var existing = Context.GetAppConfig().FindSigningCertificate();

            // The prompt comes after ShouldProcess, so with -Confirm the user can be asked twice.
            if (existing != null && !Force && !ShouldContinue("Certificate exists", PowerShellResources.CertificateExistsPrompt))
            {
                return this.DefaultCancelledResult();
            }

            Context.GetAdministrationFacade().SetCloudLinkTokenSigner(Password, ValidityPeriodDays);
            return ExecutionResult.Succeeded(PowerShellResources.CertificateUpdated);
        }
    }
}
