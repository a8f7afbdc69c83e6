/*
 * Deletes a named Cloud Link Broker record from the database configured by the given settings
 * file. The broker is looked up by name first. A missing broker is reported and treated as a
 * failure, and a failed delete also yields a failure.
 */
using System.Management.Automation;
using Dratavo.TelnoNex.Persistence.Abstractions;
using Dratavo.NetStandard.Abstractions;
using Dratavo.NetStandard.Abstractions.Entities;
using Dratavo.NetStandard.PowerShell;
using static Dratavo.NetStandard.PowerShell.CommandLineBuilderExtensions;

namespace Dratavo.CloudLink.Broker.Administration.CloudLink;

/// <summary>Removes configured cloud link broker from the database</summary>
[Cmdlet(VerbsCommon.Remove, "CloudLinkBroker", SupportsShouldProcess = true)]
public sealed class RemoveCloudLinkBroker : BaseDatabaseAuditableCmdlet
{
    /// <summary>Path to the file holding json configuration for the service.</summary>
    [Parameter(Mandatory = true, Position = 0)]
    [ValidateNotNullOrEmpty]
    public override string AppSettingsFilePath { get; set; }

    /// <summary>Cloud Link Broker name.</summary>
    [Parameter(Mandatory = true, Position = 1)]
    [ValidateNotNullOrEmpty]
    public string Name { get; set; }

    /// <inheritdoc />
    public override void CommandLineArgumentsForLogging(ICommandLineBuilder builder)
    {
        builder.Add(() => AppSettingsFilePath).Add(() => Name);
    }

    /// <inheritdoc />
    protected override Result OperationImplementation()
    {
        // The collection is resolved through the base cmdlet, which is configured from
        // AppSettingsFilePath.
        var entityCollection = GetService<IEntityCollection<CloudLinkBroker>>();
        var registedBroker = entityCollection.SingleOrDefault(Name);

        if (registedBroker != null)
        {
            // The delete uses the Name stored on the found record rather than the parameter, and
            // only an explicit false result from Delete becomes Failed.
            return entityCollection.Delete(registedBroker.Name) is false ? Result.Failed : Result.Succeeded;
        }

        // Removing a broker that is not there is a failure, not a no-op, so scripts can tell the
        // two cases apart.
        WriteObject($"Broker '{Name}' does not exist.");
        return Result.Failed;
    }
}
