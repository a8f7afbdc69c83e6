/*
 * Sets the API root through the administration facade after ShouldProcess, and echoes the new
 * value in the success message.
 */
using System.Linq.Expressions;
using System.Management.Automation;
using Dratavo.CloudLink.Administration;
using Dratavo.CloudLink.Common;

namespace Dratavo.CloudLink.PowerShell.Cmdlets
{
    [Cmdlet(VerbsCommon.Set, "CloudLinkApiRoot", SupportsShouldProcess = true)]
    public sealed class SetCloudLinkApiRoot : ModifyingCmdlet
    {
        /// <summary>
        /// A mandatory string parameter rejects null and empty input during binding; no other
        /// format check is made here.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true)]
        public string ApiRoot { get; set; }

        protected override ExecutionResult ExecuteWrite()
        {
            Context.GetAdministrationFacade()
                .SetCloudLinkApiRoot(ApiRoot);

            return ExecutionResult.Succeeded(string.Format(PowerShellResources.ApiRootSucceeded, ApiRoot));
        }

        protected override void InitializeCommandArgumentsForLogging(CommandLineBuilder builder)
        {
            builder.Add(() => ApiRoot);
        }
    }
}
