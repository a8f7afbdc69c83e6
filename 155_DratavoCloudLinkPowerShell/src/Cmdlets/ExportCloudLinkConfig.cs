/*
 * Export-CloudLinkConfig hands the password and a target file path to the administration facade,
 * which writes the configuration out. A relative path is resolved against the PowerShell session's
 * current location. An existing file is overwritten only with -Force or after the user confirms.
 * The command is audited but does not go through ShouldProcess.
 */
using System.IO;
using System.Linq.Expressions;
using System.Management.Automation;
using Dratavo.CloudLink.Administration;
using Dratavo.CloudLink.Common;

namespace Dratavo.CloudLink.PowerShell.Cmdlets
{
    [Cmdlet(VerbsData.Export, "CloudLinkConfig")]
    public sealed class ExportCloudLinkConfig : AuditableCmdlet
    {
        [Parameter(Position = 0, Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public string Password { get; set; }

        [Parameter(Position = 1, Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public string ExportPath { get; set; }

        [Parameter]
        public SwitchParameter Force { get; set; }

        protected override ExecutionResult Execute()
        {
            if (!Path.IsPathRooted(ExportPath))
            {
                // The session location can differ from the process working directory; for example,
                // "cfg.bin" at C:\Temp becomes C:\Temp\cfg.bin. The Starting audit entry has
                // already forced the lazy log text, so log lines keep the path as typed.
                ExportPath = Path.Combine(SessionState.Path.CurrentLocation.Path, ExportPath);
            }

            // A declined prompt returns a cancelled result before the facade is touched.
            if (File.Exists(ExportPath) && !Force && !ShouldContinue("File exists", $"file '{ExportPath}' already exists. Do you want to overwrite it?"))
            {
                return this.DefaultCancelledResult();
            }

            Context.GetAdministrationFacade().ExportCloudlinkConfig(Password, ExportPath);

            return ExecutionResult.Succeeded(string.Format(PowerShellResources.ConfigurationFileExported, ExportPath));
        }

        protected override void InitializeCommandArgumentsForLogging(CommandLineBuilder builder)
        {
            // Password is not added, so it never appears in audit or error logs.
            builder.Add(() => ExportPath);
        }
    }
}
