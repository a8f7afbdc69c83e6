/*
 * Registers a new Cloud Link Broker record in the database from the endpoints, scopes and name
 * given on the command line. The operation first looks the name up in the broker entity
 * collection, which it obtains from the base cmdlet's service lookup, and stops with a failure if
 * a record is already there. Otherwise it generates a client id, client secret and salt, builds
 * one broker entity from those values and the parameters, and hands it to the collection to
 * create. Every parameter value is echoed to the command-line log, including the endpoints and
 * scopes.
 */
using System.Management.Automation;
using Dratavo.TelnoNex.Persistence.Abstractions;
using Dratavo.NetStandard;
using Dratavo.NetStandard.Abstractions;
using Dratavo.NetStandard.Abstractions.Entities;
using Dratavo.NetStandard.PowerShell;
using static Dratavo.NetStandard.PowerShell.CommandLineBuilderExtensions;

namespace Dratavo.CloudLink.Broker.Administration.CloudLink;

/// <summary>Adds Cloud Link Broker to the database</summary>
[Cmdlet(VerbsCommon.New, "CloudLinkBroker", SupportsShouldProcess = true)]
public sealed class NewCloudLinkBroker : BaseDatabaseAuditableCmdlet
{
    /// <summary>Path to the file holding json configuration for the service.</summary>
    [Parameter(Mandatory = true, Position = 0)]
    [ValidateNotNullOrEmpty]
    public override string AppSettingsFilePath { get; set; }

    /// <summary>Cloud Link Broker name.</summary>
    [Parameter(Mandatory = true, Position = 1)]
    [ValidateNotNullOrEmpty]
    public string Name { get; set; }

    /// <summary>Broker STS Scope for the Agents. Used to request a token.</summary>
    [Parameter(Mandatory = true, Position = 2)]
    [ValidateNotNullOrEmpty]
    public string AgentScope { get; set; }

    /// <summary>Broker STS Scope for the Clients. Used to request a token.</summary>
    [Parameter(Mandatory = true, Position = 3)]
    [ValidateNotNullOrEmpty]
    public string ClientScope { get; set; }

    /// <summary>Broker Agent Endpoint.</summary>
    [Parameter(Mandatory = true, Position = 4)]
    [ValidateNotNullOrEmpty]
    public string AgentEndpoint { get; set; }

    /// <summary>Broker Client Endpoint.</summary>
    [Parameter(Mandatory = true, Position = 5)]
    [ValidateNotNullOrEmpty]
    public string ClientEndpoint { get; set; }

    /// <summary>Broker Authorization Endpoint.</summary>
    [Parameter(Mandatory = true, Position = 6)]
    [ValidateNotNullOrEmpty]
    public string AuthorizationEndpoint { get; set; }

    /// <summary>Broker Configuration Endpoint.</summary>
    [Parameter(Mandatory = true, Position = 7)]
    [ValidateNotNullOrEmpty]
    public string ConfigurationEndpoint { get; set; }

    /// <summary>Broker Certificates Endpoint.</summary>
    [Parameter(Mandatory = true, Position = 8)]
    [ValidateNotNullOrEmpty]
    public string CertificatesEndpoint { get; set; }

    /// <summary>Broker Discovery Endpoint.</summary>
    [Parameter(Mandatory = true, Position = 9)]
    [ValidateNotNullOrEmpty]
    public string DiscoveryEndpoint { get; set; }

    /// <inheritdoc />
    public override void CommandLineArgumentsForLogging(ICommandLineBuilder builder) =>
        builder.Add(() => AppSettingsFilePath)
            .Add(() => Name)
            .Add(() => AgentScope)
            .Add(() => ClientScope)
            .Add(() => AgentEndpoint)
            .Add(() => ClientEndpoint)
            .Add(() => AuthorizationEndpoint)
            .Add(() => ConfigurationEndpoint)
            .Add(() => CertificatesEndpoint)
            .Add(() => DiscoveryEndpoint);

    /// <inheritdoc />
    protected override Result OperationImplementation()
    {
        // The collection comes from the base cmdlet's services, which are configured from the file
        // at AppSettingsFilePath, so the record is written to whatever database that file points
        // at.
        var collection = GetService<IEntityCollection<CloudLinkBroker>>();
        // A non-null match on Name means a broker with that name already exists, so the duplicate
        // is reported rather than created.
        if (collection.SingleOrDefault(Name) != null)
        {
            // The message is written to the pipeline as output, not as an error record; the Failed
            // result is what signals the failure to the base cmdlet.
            WriteObject($"Broker '{Name}' already exists.");
            return Result.Failed;
        }

        // The generated id, secret and salt are never taken from parameters, so each broker
        // created here gets its own values and the caller never sees them.
        var (clientId, clientSecret, cloudLinkSalt) = CredentialsGenerator.Generate();
        
        // The constructor arguments are positional: endpoints first, then the three generated
        // credentials, then the two scopes; reordering them here would silently swap fields of the
        // stored record.
        collection.Create(new CloudLinkBroker(Name, AgentEndpoint, ClientEndpoint, AuthorizationEndpoint, ConfigurationEndpoint, CertificatesEndpoint, DiscoveryEndpoint, clientId, clientSecret, cloudLinkSalt, AgentScope, ClientScope));

        // Success is reported only after Create returns; an exception from Create propagates to
        // the base cmdlet.
        return Result.Succeeded;
    }
}
