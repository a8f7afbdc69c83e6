/*
 * Checks that a SQL Server connection string works by opening the connection and reading one row
 * from the GrpcBroker table. Success means the server is reachable, the credentials are accepted
 * and that table can be queried. No parameter is written to the command-line log.
 */
using System.Data.SqlClient;
using System.Management.Automation;
using Dratavo.NetStandard;
using Dratavo.NetStandard.Abstractions;
using Dratavo.NetStandard.PowerShell;

namespace Dratavo.CloudLink.Broker.Administration.CloudLink;

/// <summary>Tests connection string for .net sql client sql service.</summary>
[Cmdlet(VerbsDiagnostic.Test, "CloudLinkConnectionString", SupportsShouldProcess = true)]
public sealed class TestCloudLinkConnectionString : BaseShouldProcessCmdlet
{
    /// <summary>Connection String.</summary>
    [Parameter(Mandatory = true, Position = 0)]
    [ValidateNotNullOrEmpty]
    public string ConnectionString { get; set; }

    public TestCloudLinkConnectionString()
        : base(Listeners.FileAuditListener, "CloudLink Connection String")
    {
    }

    /// <inheritdoc />
    public override void CommandLineArgumentsForLogging(ICommandLineBuilder builder)
    {
    }

    /// <inheritdoc />
    protected override Result OperationImplementation()
    {
        // The connection is disposed on every path, including the failure return after the catch.
        using (var connection = new SqlConnection { ConnectionString = ConnectionString })
        {
            try
            {
                connection.Open();

                // Querying GrpcBroker also catches a connection string that points at a database
                // without that table.
                using var command = new SqlCommand("SELECT 1 from GrpcBroker", connection);
                using var reader = command.ExecuteReader();
                // An empty table still passes, because the result of Read is ignored.
                reader.Read();
                
                WriteObject("SQL Connection succeeded.");
                return Result.Succeeded;
            }
            catch (Exception e)
            {
                // Only the message is written, and the method falls through to the Failed return.
                WriteObject($"SQL Connection failed. Error: {e.Message}");
            }

            return Result.Failed;
        }
    }
}
