/*
 * Import-CloudLinkConfig hands the password and a source file path to the administration facade,
 * which loads the configuration. As a modifying command it is audited and first has to pass
 * ShouldProcess. A relative path is resolved against the session's current location.
 */
using System.IO;
using System.Linq.Expressions;
using System.Management.Automation;
using Dratavo.CloudLink.Administration;
using Dratavo.CloudLink.Common;

namespace Dratavo.CloudLink.PowerShell.Cmdlets
{
    [Cmdlet(VerbsData.Import, "CloudLinkConfig", SupportsShouldProcess = true)]
    public sealed class ImportCloudLinkConfig : ModifyingCmdlet
    {
        [Parameter(Position = 0, Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public string Password { get; set; }

        [Parameter(Position = 1, Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public string SourcePath { get; set; }

        protected override ExecutionResult ExecuteWrite()
        {
            if (!Path.IsPathRooted(SourcePath))
            {
                // The audit log text was fixed in BeginProcessing, so log lines show the path as
                // typed, not this resolved one.
                SourcePath = Path.Combine(SessionState.Path.CurrentLocation.Path, SourcePath);
            }

            Context.GetAdministrationFacade().ImportCloudlinkConfig(Password, SourcePath);
            return ExecutionResult.Succeeded(PowerShellResources.ConfigurationFileUpdated);
        }

        protected override void InitializeCommandArgumentsForLogging(CommandLineBuilder builder)
        {
            // Only the path is logged; the password is left out.
            builder.Add(() => SourcePath);
        }
    }
}
