/*
 * PowerShell cmdlet that remaps each CloudLink agent name returned by one stored procedure onto
 * the broker named by BrokerName. It calls a remap procedure once per agent inside a single
 * ambient transaction, writing a progress message for each agent. The result is Succeeded only if
 * every remap finishes without throwing.
 */
using System;
using System.Collections.Generic;

using System.Management.Automation;

using Dratavo.Data.SqlClient;
using Dratavo.TelnoNex.Persistence;
using Dratavo.NetStandard.Abstractions;
using Dratavo.NetStandard.PowerShell;

namespace Dratavo.CloudLink.Broker.Administration.CloudLink
{
    [Cmdlet(
        VerbsData.Update,
        "CloudLinkAgents",
        SupportsShouldProcess = true)]
    public sealed class UpdateCloudLinkAgents : BaseDatabaseAuditableCmdlet
    {
        [Parameter(
            Mandatory = true,
            Position = 0)]
        [ValidateNotNullOrEmpty]
        public override string AppSettingsFilePath { get; set; }

        [Parameter(
            Mandatory = true,
            Position = 1)]
        [ValidateNotNullOrEmpty]
        public string BrokerName { get; set; }

        /// <summary>
        /// Only BrokerName is added to the logged command line.
        /// </summary>
        public override void CommandLineArgumentsForLogging(ICommandLineBuilder builder) => builder.Add(() => BrokerName);

        protected override Result OperationImplementation()
        {
            var database = GetService<IDatabase>();

            var agentNames = GetAgentNames(database);
            using (var transaction = new System.Transactions.TransactionScope())
            {
                foreach (var agentName in agentNames)
                {
                    WriteObject($"Updating CloudLink Agent '{agentName}'.");

                    UpdateAgent(agentName, database);
                }

                // Complete marks the scope for commit. If any UpdateAgent call throws, the scope
                // is disposed without Complete, and the ambient transaction is rolled back.
                transaction.Complete();
            }
            return Result.Succeeded;
        }

        private static IEnumerable<string> GetAgentNames(IDatabase database)
        {
            return database.StoredProcedures["[dbo].[Upgrade_15_2_0_CloudLink_GetName]"]
                                        .ExecuteCollection(record => (string)record["Name"]);
        }

        private void UpdateAgent(string agentName, IDatabase database)
        {
            // Each agent gets its own new routing code: a Guid formatted with "N", which is 32 hex
            // digits without hyphens.
            database.StoredProcedures["[dbo].[Upgrade_15_2_0_CloudLinkAgent_Remap]"]
                    // Target Agent Parameters
                    .AddParameter("CloudLinkAgentName", agentName)
                    // Target Broker Parameters
                    .AddParameter("GrpcBrokerName", BrokerName)
                    .AddParameter("BrokerRoutingCode", Guid.NewGuid().ToString("N"))
                    .ExecuteNonQuery();
        }
    }
}
