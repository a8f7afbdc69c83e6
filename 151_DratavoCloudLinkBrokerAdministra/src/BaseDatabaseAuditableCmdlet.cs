using System.Management.Automation;
using JetBrains.Annotations;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.NetStandard.PowerShell;




namespace Dratavo.CloudLink.Broker.Administration;

/// <summary>
///     Defines the base class for the administration PowerShell cmdlets that interact with a database.
/// </summary>
public abstract class BaseDatabaseAuditableCmdlet : BaseShouldProcessCmdlet, IAppSettingsHolder
{
    /// <inheritdoc cref="IAppSettingsHolder.AppSettingsFilePath" />
    public abstract string AppSettingsFilePath { get; set; }

    /// <summary>
    ///     Initializes a new instance of the <see cref="BaseDatabaseAuditableCmdlet" /> class.
    /// </summary>
    protected BaseDatabaseAuditableCmdlet()
        : base(Listeners.DatabaseAuditListener, "MobiControl Database")
    {
    }

    /// <inheritdoc />
    protected override void AddServices(IServiceCollection services)
    {
        // Runs from the lazy provider, after PowerShell has bound AppSettingsFilePath.
        services.AddDatabase(AppSettingsFilePath);
    }

    /// <inheritdoc />
    protected override void AdditionalValidation(IValidationBuilder builder)
    {
        // Runs after the ShouldProcess confirmation, so the file check happens only once the user
        // agrees.
        builder.AppSettingsExists(this);
    }
}
