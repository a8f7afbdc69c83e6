namespace Dratavo.IoT.Protocols.Stacks.Base
{
    /// <summary>
    /// Protocol Adapter (PA) configuration constants required for the base setup.
    /// </summary>
    public static class PaConfigurationConstants
    {
        /// <summary>
        /// Protocol Adapter component ID.
        /// </summary>
        public const string ComponentId = "componentId";

        /// <summary>
        /// Flag to specify if the encryption key from command line is encrypted.
        /// </summary>
        public const string EncryptionKeySecured = "encryptionKeySecured";

        /// <summary>
        /// The file name containing the encryption key for encrypting/ decrypting sensitive data in memory and disk.
        /// The file content will NOT be encrypted regardless of the flag <see cref="EncryptionKeySecured"/>
        /// </summary>
        public const string EncryptionCertificateFileName = "encryptionCertificateFileName";

        /// <summary>
        /// The full path of the adapter.
        /// pa_type corresponds to the physical file path of the adapter in the installation structure or passed on
        /// command line during development.
        /// </summary>
        public const string PaType = "pa_type";

        /// <summary>
        /// Certificate file path required for SSL communication.
        /// </summary>
        public const string CertificatePath = "cert";

        /// <summary>
        /// CA certificate file path required for SSL communication.
        /// </summary>
        public const string CaCertificatePath = "cacert";

        /// <summary>
        /// Certificate password to decrypt certificate.
        /// Required for SSL communication.
        /// </summary>
        public const string CertificatePasswordSecured = "certPasswordSecured";

        /// <summary>
        /// CA certificate password to decrypt certificate.
        /// Required for SSL communication.
        /// </summary>
        public const string CaCertificatePasswordSecured = "caCertPasswordSecured";

        /// <summary>
        /// Command channel inactivity timeout duration.
        /// </summary>
        public const string InactivityTimeoutDuration = "inactivity_timeout_duration";

        /// <summary>
        /// Pong timeout duration.
        /// </summary>
        public const string PongTimeoutDuration = "pong_timeout_duration";

        /// <summary>
        /// Defines how often to log statistics information in logs.
        /// If not specified, statistics printing is disabled.
        /// </summary>
        public const string StatisticsPrintingInterval = "statisticsPrintingInterval";

        /// <summary>
        /// Soft size cap in bytes for the file cache.
        /// </summary>
        public const string FileCacheSizeLimitInBytes = "fileCacheSizeLimitInBytes";

        /// <summary>
        /// Minimum allowed value for transport commands timeout in milliseconds.
        /// </summary>
        public const string MinimumTransportTimeoutInMs = "minimumTransportTimeoutInMs";

        /// <summary>
        /// Periodicity of the message expiry diagnostic logging.
        /// </summary>
        public const string MessageExpirationCleanupIntervalSeconds = "messageExpirationCleanupIntervalSeconds";

        /// <summary>
        /// Enable/Disable telemetry for this PA.
        /// </summary>
        public const string TelemetrySettings = "telemetrySettings";

        /// <summary>
        /// One time initialization settings.
        /// </summary>
        public const string OneTimeInitSettings = "oneTimeInitSettings";

        /// <summary>
        /// Override Protocol Adapter name (not type) As configured in MSE command line.
        /// </summary>
        public const string OverridePaName = "overridePaName";

        /// <summary>
        /// The http client pool connection lifetime.
        /// </summary>
        public const string FileStoreHttpClientPoolConnectionLifetimeMinutes = "fileStoreHttpClientPoolConnectionLifetimeMinutes";

        /// <summary>
        /// The timeout for filestore file webrequest.
        /// </summary>
        public const string FileStoreDownloadTimeoutSeconds = "fileStoreDownloadTimeoutSeconds";

        /// <summary>
        /// The timeout for filestore file webrequest.
        /// </summary>
        public const string InstallerPackageDownloadTimeoutSeconds = "installerPackageDownloadTimeoutSeconds";
    }
}
