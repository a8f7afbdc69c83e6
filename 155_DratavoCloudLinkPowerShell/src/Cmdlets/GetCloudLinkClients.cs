/*
 * Lists the configured clients as a name-to-id hashtable. When there are none, it writes a
 * resource message instead.
 */
using System.Collections;
using System.Linq;
using System.Management.Automation;
using Dratavo.CloudLink.Administration;
using Dratavo.CloudLink.Common;
using Dratavo.CloudLink.Common.Config;

namespace Dratavo.CloudLink.PowerShell.Cmdlets
{
    [Cmdlet(VerbsCommon.Get, "CloudLinkClients", SupportsShouldProcess = true)]
    [OutputType(typeof(string))]
    public sealed class GetCloudLinkClients : BaseCmdlet
    {
        protected override ExecutionResult Execute()
        {
            // ToDictionary throws ArgumentException if two clients share a name; that exception
            // becomes a failed result in ProcessRecord.
            var result = Context.GetAppConfig()
                                .GetCloudLinkClients()
                                .ToDictionary(c => c.Name, c => c.Id);

            if (result.Any())
            {
                WriteObject(new Hashtable(result));
            }
            else
            {
                // The message goes out as ordinary pipeline output, not as an error, and the
                // command still succeeds.
                WriteObject(PowerShellResources.NoClientsConfigured);
            }

            return ExecutionResult.Succeeded();
        }
    }
}
