/*
 * Top-level cloning manifest that gathers installation identity, license, SQL Server and
 * encryption data, plus host, certificate, component and database entries. Nested objects and
 * collections start as empty instances, so a freshly built manifest can be filled by adding to
 * them without null checks.
 */
using JetBrains.Annotations;
namespace Dratavo.Connect.Common.Cloning;

[PublicAPI]
public class ConnectManifestInfo
{
    public string? Description { get; set; }
    public DateTimeOffset Timestamp { get; set; }
    public LicenseInfo? LicenseInfo { get; set; }
    public string? InstallationId { get; set; }
    public string? TenantId { get; set; }
    public string? FileStoreRootPath { get; set; }
    public string? MsClusterFqdn { get; set; }

    public SqlServerInfo SqlInfo { get; set; } = new();
    public EncryptionInfo EncryptionInfo { get; set; } = new();

    public Dictionary<string, HostInfo> Hosts { get; set; } = new();
    public List<ManifestCertificateInfo> Certificates { get; set; } = new();
    public List<ConnectComponentInfo> ConnectComponents { get; set; } = new();
    public List<DatabaseInfo> Databases { get; set; } = new();
}
