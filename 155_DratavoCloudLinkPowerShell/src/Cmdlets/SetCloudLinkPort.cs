/*
 * Sets the port through the administration facade after ShouldProcess, and echoes the new port in
 * the success message.
 */
using System.Linq.Expressions;
using System.Management.Automation;
using Dratavo.CloudLink.Administration;
using Dratavo.CloudLink.Common;

namespace Dratavo.CloudLink.PowerShell.Cmdlets
{
    [Cmdlet(VerbsCommon.Set, "CloudLinkPort", SupportsShouldProcess = true)]
    public sealed class SetCloudLinkPort : ModifyingCmdlet
    {
        [Parameter(Position = 0, Mandatory = true)]
        [ValidateRange(0, ushort.MaxValue)]
        public int Port { get; set; }

        protected override ExecutionResult ExecuteWrite()
        {
            Context.GetAdministrationFacade()
                .SetCloudLinkPort(Port);

            return ExecutionResult.Succeeded(string.Format(PowerShellResources.PortUpdated, Port));
        }

        protected override void InitializeCommandArgumentsForLogging(CommandLineBuilder builder)
        {
            builder.Add(() => Port);
        }
    }
}
