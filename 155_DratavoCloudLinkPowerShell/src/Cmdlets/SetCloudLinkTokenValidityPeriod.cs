/*
 * Sets the validity period of the chosen token type through the administration facade after
 * ShouldProcess. The duration is given in milliseconds.
 */
using System.Linq.Expressions;
using System.Management.Automation;
using Dratavo.CloudLink.Administration;
using Dratavo.CloudLink.Common;

namespace Dratavo.CloudLink.PowerShell.Cmdlets
{
    [Cmdlet(VerbsCommon.Set, "CloudLinkTokenValidityPeriod", SupportsShouldProcess = true)]
    public sealed class SetCloudLinkTokenValidityPeriod : ModifyingCmdlet
    {
        [Parameter(Position = 0, Mandatory = true)]
        public TokenType TokenName { get; set; }

        [Parameter(Position = 1, Mandatory = true)]
        [ValidateRange(0d, double.MaxValue)]
        public double DurationMilliseconds { get; set; }

        protected override ExecutionResult ExecuteWrite()
        {
            Context.GetAdministrationFacade()
                .SetCloudLinkTokenValidityPeriod(TokenName, DurationMilliseconds);

            return ExecutionResult.Succeeded(PowerShellResources.TokenPeriodUpdated);
        }

        protected override void InitializeCommandArgumentsForLogging(CommandLineBuilder builder)
        {
            // Add returns the builder, so both arguments land in this order, for example
            // "-TokenName '...' -DurationMilliseconds '3600000'".
            builder.Add(() => TokenName)
                .Add(() => DurationMilliseconds);
        }
    }
}
