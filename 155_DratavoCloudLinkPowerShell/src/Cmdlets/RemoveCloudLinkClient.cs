/*
 * Removes a client by name through the administration facade once ShouldProcess allows it. No
 * existence check is made here before the call.
 */
using System.Linq.Expressions;
using System.Management.Automation;
using Dratavo.CloudLink.Administration;
using Dratavo.CloudLink.Common;

namespace Dratavo.CloudLink.PowerShell.Cmdlets
{
    [Cmdlet(VerbsCommon.Remove, "CloudLinkClient", SupportsShouldProcess = true)]
    public sealed class RemoveCloudLinkClient : ModifyingCmdlet
    {
        [Parameter(Position = 0, Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public string Name { get; set; }

        protected override ExecutionResult ExecuteWrite()
        {
            Context.GetAdministrationFacade()
                .RemoveCloudLinkClient(Name);

            // The success message embeds the name as given, for example "abc" for -Name abc.
            return ExecutionResult.Succeeded(string.Format(PowerShellResources.ClientRemoved, Name));
        }

        protected override void InitializeCommandArgumentsForLogging(CommandLineBuilder builder)
        {
            builder.Add(() => Name);
        }
    }
}
