using Dratavo.CloudLink.Broker.Abstractions;
using Dratavo.NetStandard.Abstractions;
using System.Collections.Generic;



namespace Dratavo.CloudLink.Broker.Administration;

/// <summary>
///     The administration configuration.
/// </summary>
internal static class Configuration
{
    /// <summary>
    ///     The application settings name that is used as prefix to find files like 'boundappsettings.json' on disk.
    /// </summary>
    public const string ApplicationName = "CloudLinkBrokerAdministration";

    /// <summary>
    ///     The configuration path separator.
    /// </summary>
    public const string JsonPathSeparator = ":";

    /// <summary>
    ///     The configuration properties.
    /// </summary>
    public static IReadOnlyDictionary<string, ConfigurationPropertyInfo> Properties =>
        LazyConfigurationProperties.Value;

    /// <summary>
    ///     The lazily loaded configuration properties.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, ConfigurationPropertyInfo>>
        LazyConfigurationProperties = new(() =>
            new ConfigurationPropertiesBuilder()
                .Add("Kestrel:Endpoints:https:Url")
                .Add("Kestrel:Endpoints:https:Certificate:Subject")
                .Add(new ConfigurationPropertyInfo("Kestrel:Endpoints:https:Certificate:Password", true))
                .Add("Kestrel:Endpoints:https:Certificate:Path")
                .Add<AuthorizationConfiguration>()
                .Add<AuthorizationServiceConfiguration>()
                .Add<HealthCheckConfiguration>()
                .Add<OrchestrationConfiguration>()
                .Add<ProxyConfiguration>()
                .Add<DatabaseConfiguration>()
                .Add<DiscoveryServiceConfiguration>()
                .Add("Aws:Region")
                .Add("Aws:Name")
                .Add("Aws:AwsProfile")
                .Build()
        );
}
