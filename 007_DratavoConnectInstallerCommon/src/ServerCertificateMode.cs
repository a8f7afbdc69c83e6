namespace Dratavo.Connect.Installer.Common
{
    /// <summary>
    /// The certificate mode is currently used only for the management server.
    /// </summary>
    public enum ServerCertificateMode
    {
        /// <summary>
        /// Ignore and skip this certificate.
        /// </summary>
        Skip = 0,

        /// <summary>
        /// Create new self-signed root certificate.
        /// </summary>
        Root = 1,

        /// <summary>
        /// Use new self-signed root certificate.
        /// </summary>
        UseRootCert = 2,

        /// <summary>
        /// Use an existing root certificate. Root and all its intermediate certificates will be loaded during the server certificate creation.
        /// </summary>
        UseCustomRootCert = 3,

        /// <summary>
        /// Load certificate from the file in the file system.
        /// </summary>
        LoadFromFile = 4,

        /// <summary>
        /// Use an existing certificate that was pre-installed on the server. This certificate is to be created before installation.
        /// </summary>
        UsePreInstalled = 5,

        /// <summary>
        /// Use an existing certificate that was pre-loaded to the DB on server upgrade.
        /// </summary>
        UsePreLoaded = 6,

        /// <summary>
        /// Request server certificate from active management server.
        /// </summary>
        RequestFromActiveMs = 7,

        /// <summary>
        /// Load certificate from the file in the file system and use root and intermediate certificates from the DB.
        /// </summary>
        LoadFromFileUseExistingInDb = 8
    }
}
