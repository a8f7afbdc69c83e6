using Dratavo.Connect.Installer.Common.Configuration;

namespace Dratavo.Connect.Installer.Common;

using System;
using System.Collections.Generic;

/// <summary>
/// Per-service installation settings: what to copy, which config files to rewrite after copying,
/// and how the service joins a protocol adapter cluster.
/// </summary>
public class ServiceConfig
{
    public string ServiceName { get; set; }

    public string RelativePath { get; set; } // Service exe file path, relative

    public bool Install { get; set; } // Skip executable file copying and service installation if false

    public string LogServiceIp { get; set; }

    public string LogServicePort { get; set; }

    public string[] Platforms { get; set; } = Array.Empty<string>();

    public bool CopyToProgramData { get; set; } // Copies content to ProgramData folder

    public string AppSettingsDestinationPath { get; set; }

    public string AppSettingsCopyPath { get; set; }

    /// <summary>
    /// True only when the copy path ends in "json" (any case); a null path gives false rather than
    /// throwing.
    /// </summary>
    public bool HasJsonConfig => AppSettingsCopyPath?.EndsWith("json", StringComparison.OrdinalIgnoreCase) == true;

    public ConfigMigrationInfo ConfigMigrationInfo { get; set; } = new ConfigMigrationInfo();

    /// <summary>
    /// Config lines that need to be overwritten after installation
    /// Key - Config section to be overwritten.
    ///       NOTE: All '.' should be represented as '..'
    /// Value - The config string to insert
    /// </summary>
    public Dictionary<string, string> ConfigOverrides { get; set; } = new Dictionary<string, string>();

    /// <summary>
    /// Collections default to empty, so callers can enumerate them without null checks.
    /// </summary>
    public Dictionary<string, string> ConfigInDbOverrides { get; set; } = new Dictionary<string, string>();

    public List<CertificateImportAndBindInfo> CertificatesToImport { get; set; } = new List<CertificateImportAndBindInfo>();

    public string RSAKeySecured { get; set; }

    public bool UsesCertificateEncryption { get; set; }

    public bool InstallAsPartOfCluster { get; set; }

    public bool SkipClusterPaValidation { get; set; }
    public int ProtocolAdapterClusterId { get; set; }

    public string ProtocolAdapterClusterName { get; set; }

    public string LoggerConfigFileName { get; set; }

    public bool IgnoreLoggerConfiguration { get; set; }
    public Services.Clusterization.ProtocolAdapterInfo ProtocolAdapterClusterTarget { get; set; }

    /// <summary>
    /// True only when a target is set and it is not a cluster; a null target gives false, not a
    /// standalone-to-cluster conversion.
    /// </summary>
    public bool CreatingProtocolAdapterClusterFromStandalonePa => ProtocolAdapterClusterTarget?.IsCluster == false;
    public string SnmpTrapPort { get; set; }

    public string DisplayName { get; set; }

    /// <summary>
    /// Defaults to true, so a config that omits this flag still installs as a service.
    /// </summary>
    public bool InstallAsService { get; set; } = true;
}
