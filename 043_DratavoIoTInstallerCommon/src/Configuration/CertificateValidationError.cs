namespace Dratavo.IoT.Installer.Common.Configuration
{
    /// <summary>
    /// A collection of Certificate validation errors used for distinguishing the cause
    /// of certificate loading error during configuration TLS.
    /// </summary>
    public enum CertificateValidationError
    {
        /// <summary>
        /// No error occured in the operation
        /// </summary>
        NoError,

        /// <summary>
        /// Failed to import certificate from the specified source.
        /// </summary>
        IncorrectCertificateImportMode,

        /// <summary>
        /// File path of the .pfx file was not specified
        /// </summary>
        FilePathNotSpecified,

        /// <summary>
        /// The specified file was not found
        /// </summary>
        FileNotFound,

        /// <summary>
        /// The certificate loaded does not have private key.
        /// </summary>
        PrivateKeyMissing,

        /// <summary>
        /// Certificate needs to protected a password while exporting.
        /// </summary>
        PrivateKeyNotPasswordProtected,

        /// <summary>
        /// Unable to verify X509 certificate chain.
        /// </summary>
        CantVerifyX509CertificateChain,

        /// <summary>
        /// Cryptographic exception occured when attempting to load certificate.
        /// </summary>
        CryptographicException,

        /// <summary>
        /// Unknown exception occurred when attempting to load certificate.
        /// </summary>
        UnknownException,

        /// <summary>
        /// Invalid file path specified to export certificate to
        /// </summary>
        ExportInvalidFilePath,

        /// <summary>
        /// password is required when attempting to export a certificate into pfx.
        /// </summary>
        ExportPasswordIsMissing,
        
        /// <summary>
        /// Certificate specified is not yet valid.
        /// </summary>
        NotYetValid,

        /// <summary>
        /// Certificate specified has expired.
        /// </summary>
        Expired,

        /// <summary>
        /// Certificate is missing certain constraints required for certificate signing. (EKU: CertSign / CRLSign / DigitalSignature)
        /// </summary>
        LacksBasicConstraintForCertificateSigning,

        /// <summary>
        /// Certificate expires prior to the acceptable age limit (e.g. 5 years for extended install)
        /// </summary>
        ExpiresLessThanAllowedAge,

        /// <summary>
        /// Cert thumbprint not available in store
        /// </summary>
        ThumbprintNotFoundInStore
    }
}
