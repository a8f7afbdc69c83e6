/*
 * Creates a named client through the administration facade and writes the generated client ID and
 * secret as a hashtable. ShouldProcess runs first. If a client with the same name already exists,
 * the user must also confirm the replacement unless -Force is given.
 */
using System;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using System.Management.Automation;
using Dratavo.CloudLink.Administration;
using Dratavo.CloudLink.Common;
using Dratavo.CloudLink.Common.Config;

namespace Dratavo.CloudLink.PowerShell.Cmdlets
{
    [Cmdlet(VerbsCommon.New, "CloudLinkClient", SupportsShouldProcess = true)]
    [OutputType(typeof(string))]
    public sealed class NewCloudLinkClient : ModifyingCmdlet
    {
        internal const string ClientIdKey = "Client ID";
        internal const string SecretKey = "Secret";

        [Parameter(Position = 0, Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public string Name { get; set; }

        [Parameter]
        public SwitchParameter Force { get; set; }

        protected override ExecutionResult ExecuteWrite()
        {
            var clients = Context.GetAppConfig()
                .GetCloudLinkClients();

            // Names are compared with exact, case-sensitive string equality, so "App" and "app"
            // count as different clients and no prompt appears.
            if (clients.Where(c => c.Name == Name)
                       .Select(c => c)
                       .Any() && !Force && !ShouldContinue("Client exists", $"Client '{Name}' already exists. Do you want to replace it?"))
            {
                return this.DefaultCancelledResult();
            }

            // The secret appears only in this pipeline output. The log text holds just the name,
            // so the secret is not written to the audit or error traces.
            var (clientId, secret) = Context.GetAdministrationFacade().NewCloudLinkClient(Name);

            WriteObject(new Hashtable
            {
                [ClientIdKey] = clientId,
                [SecretKey] = secret
            });

            // No message is attached, so the hashtable above is the only output.
            return ExecutionResult.Succeeded();
        }

        protected override void InitializeCommandArgumentsForLogging(CommandLineBuilder builder)
        {
            builder.Add(() => Name);
        }
    }
}
