using JetBrains.Annotations;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.CloudLink.Broker.Administration;
using Dratavo.TelnoNex.Persistence.Abstractions;
using Dratavo.NetStandard.Abstractions;
using Dratavo.NetStandard.Abstractions.Entities;
using Dratavo.NetStandard.PowerShell;
using System.Linq;
using System.Linq.Expressions;
using System.Management.Automation;


namespace Dratavo.CloudLink.Broker.Administration.CloudLink;

/// <summary>
///     Gets the registered CloudLink Brokers from the DRATAVO MobiControl database.
/// </summary>
/// <example>
///     <code>PS C:\> Get-CloudLinkBrokers -AppSettingsFilePath C:\Program Files\DRATAVO\MobiControl\WebApp\data\appSettings.json</code>
/// </example>
[PublicAPI]
[Cmdlet(VerbsCommon.Get, "CloudLinkBrokers")]
public sealed class GetCloudLinkBrokers : BaseVoidCmdlet, IAppSettingsHolder
{
    /// <summary>
    ///     Gets or sets the path to the DRATAVO MobiControl 'appSettings.json' file.
    /// </summary>
    [Parameter(Mandatory = true, Position = 0)]
    [ValidateNotNullOrEmpty]
    public string AppSettingsFilePath { get; set; }

    /// <summary>
    ///     Initializes a new instance of the <see cref="GetCloudLinkBrokers" /> class.
    /// </summary>
    public GetCloudLinkBrokers()
        : base(Listeners.LoggingListener)
    {
    }

    /// <inheritdoc />
    public override void CommandLineArgumentsForLogging(ICommandLineBuilder builder)
    {
        // The settings path is included in the logged command line.
        builder.Add(() => AppSettingsFilePath);
    }

    /// <inheritdoc />
    protected sealed override void AddServices(IServiceCollection services)
    {
        services.AddDatabase(AppSettingsFilePath);
    }

    /// <inheritdoc />
    protected sealed override void Validation(IValidationBuilder builder)
    {
        // Overrides the base validation, so this read-only command has no confirmation prompt.
        builder.AppSettingsExists(this);
    }

    /// <inheritdoc />
    protected sealed override void VoidOperationImplementation()
    {
        // All brokers are loaded into memory at once.
        var brokers = GetService<IEntityCollection<Dratavo.TelnoNex.Persistence.Abstractions.CloudLinkBroker>>().All().ToList();
        if (brokers.Any())
        {
            foreach (IEntity<string, Dratavo.TelnoNex.Persistence.Abstractions.CloudLinkBroker> broker in brokers)
            {
                // The blank line separates brokers in console output.
                WriteObject(string.Empty);
                WriteObject("CloudLink Broker:");
                WriteObject(AdministrationUtils.ToHashTable(broker.Data));
            }
        }
        else
        {
            WriteObject("No brokers found.");
        }
    }
}
