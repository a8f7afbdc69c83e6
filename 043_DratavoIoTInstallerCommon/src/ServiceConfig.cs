/*
 * Mutable settings for one service to install. These cover paths, logging targets, configuration
 * overrides, certificates, cluster assignment and trap port. Collections start empty, and two
 * computed flags are derived from the appsettings copy path and the cluster target.
 */
using System;
using System.Collections.Generic;
using Dratavo.IoT.Installer.Common.Configuration;
using Dratavo.IoT.Installer.Common.Services.Clusterization;

namespace Dratavo.IoT.Installer.Common
{
    public class ServiceConfig
    {
        public string ServiceName { get; set; }
        public string DisplayName { get; set; }
        public string RelativePath { get; set; }
        public bool Install { get; set; }

        /// <summary>
        /// Defaults to true, so a service is registered as a service unless a caller turns it off.
        /// </summary>
        public bool InstallAsService { get; set; } = true;

        public string LogServiceIp { get; set; }

        public string LogServicePort { get; set; }

        public bool CopyToProgramData { get; set; }

        public string AppSettingsDestinationPath { get; set; }
        public string AppSettingsCopyPath { get; set; }
        /// <summary>
        /// True only for a non-null path ending in "json", in any case. For example,
        /// "appsettings.JSON" is true and "app.config" is false.
        /// </summary>
        public bool HasJsonConfig => AppSettingsCopyPath != null
                                     && AppSettingsCopyPath.EndsWith("json", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Starts as an empty instance so callers can fill it without a null check.
        /// </summary>
        public ConfigMigrationInfo ConfigMigrationInfo { get; set; } = new();

        /// <summary>
        /// Starts empty so entries can be added directly.
        /// </summary>
        public Dictionary<string, string> ConfigOverrides { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> ConfigInDbOverrides { get; set; } = new Dictionary<string, string>();

        public List<CertificateImportAndBindInfo> CertificatesToImport { get; set; } = new List<CertificateImportAndBindInfo>();
        public string RSAKeySecured { get; set; }
        public bool UsesCertificateEncryption { get; set; }

        /// <summary>
        /// Indicates if the protocol adapter being installed will be assigned to the selected cluster.
        /// </summary>
        public bool InstallAsPartOfCluster { get; set; }
        public bool SkipClusterPaValidation { get; set; }
        public int ProtocolAdapterClusterId { get; set; }
        public string ProtocolAdapterClusterName { get; set; }
        public ProtocolAdapterInfo ProtocolAdapterClusterTarget { get; set; }
        /// <summary>
        /// True only when a target is set and IsCluster is false. A null target gives false.
        /// </summary>
        public bool CreatingProtocolAdapterClusterFromStandalonePa => ProtocolAdapterClusterTarget?.IsCluster == false;

        public string LoggerConfigFileName { get; set; }
        public bool IgnoreLoggerConfiguration { get; set; }

        public string SnmpTrapPort { get; set; }
    }
}
