/*
 * Writes one supported setting into the broker's JSON settings file. The key must be one of the
 * entries in Configuration.Properties; the matching property description and the raw value are
 * then passed to AppSettingsWriter, which does the actual file update. The file must exist before
 * the operation runs.
 */
using System.Management.Automation;
using Dratavo.NetStandard;
using Dratavo.NetStandard.Abstractions;
using Dratavo.NetStandard.PowerShell;

namespace Dratavo.CloudLink.Broker.Administration.CloudLink;

/// <summary>Sets cloud link broker configuration.</summary>
[Cmdlet(VerbsCommon.Set, "CloudLinkConfiguration", SupportsShouldProcess = true)]
public sealed class SetCloudLinkConfiguration : BaseShouldProcessCmdlet, IAppSettingsHolder
{
    /// <summary>
    /// Audits go to the file audit listener under the "Cloud Link Broker Configuration" label.
    /// </summary>
    public SetCloudLinkConfiguration()
        : base(Listeners.FileAuditListener, "Cloud Link Broker Configuration")
    {
    }

    /// <summary>Path to the file holding json configuration for the service.</summary>
    [Parameter(Mandatory = true, Position = 0)]
    [ValidateNotNullOrEmpty]
    public string AppSettingsFilePath { get; set; }

    /// <summary>Setting key.</summary>
    [Parameter(Mandatory = true, Position = 1)]
    [ValidateNotNullOrEmpty]
    public string Key { get; set; }

    /// <summary>Setting value.</summary>
    [Parameter(Mandatory = true, Position = 2)]
    [ValidateNotNullOrEmpty]
    public string Value { get; set; }

    /// <inheritdoc />
    public override void CommandLineArgumentsForLogging(ICommandLineBuilder builder)
    {
        // Value is logged as given, so whatever is set here appears in the command-line log.
        builder.Add(() => AppSettingsFilePath)
            .Add(() => Key)
            .Add(() => Value);
    }

    /// <inheritdoc />
    protected override void AdditionalValidation(IValidationBuilder builder)
    {
        // Rejects a missing settings file before the write is attempted.
        builder.AppSettingsExists(this);
    }

    /// <inheritdoc />
    protected override Result OperationImplementation()
    {
        // Key lookup uses whatever comparer the Properties dictionary was built with. An unknown
        // key fails without touching the file.
        if (!Configuration.Properties.TryGetValue(Key, out var configurationProperty))
        {
            WriteObject($"The Cloud Link configuration key '{Key}' is not supported.");
            return Result.Failed;
        }

        // The property found for the key, not the raw Key string, tells the writer where and how
        // the value is stored.
        AppSettingsWriter.Write(AppSettingsFilePath, configurationProperty, Value);
        return Result.Succeeded;
    }
}
