using System.Security.Authentication;
using Dratavo.Connect.Common.HealthCheck;

namespace Dratavo.Connect.ManagementServer.Services.Ldap;

/// <inheritdoc cref="IHealthCheckState" />
public class SAMLHealthState
{
    /// <inheritdoc cref="IHealthCheckState" />
    public string Name { get; set; }

    /// <inheritdoc cref="IHealthCheckState" />
    public bool SettingsExists { get; set; }

    /// <inheritdoc cref="IHealthCheckState" />
    public bool Accessible { get; set; }

    /// <inheritdoc cref="IHealthCheckState" />
    public string Address { get; set; }
    /// <inheritdoc cref="IHealthCheckState" />
    public CertificateData? RootCertificate { get; set; }

    /// <inheritdoc cref="IHealthCheckState" />
    public string? Error { get; set; }
}
