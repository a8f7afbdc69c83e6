namespace Dratavo.Connect.Installer.Common
{
    /// <summary>
    /// The mode for root ssl certificate.
    /// </summary>
    public enum RootCertificateMode
    {
        /// <summary>
        /// Import existing root certificate for signing the wireless server ssl certificate.
        /// </summary>
        ImportExisting = 0,

        /// <summary>
        /// Generate a new root certificate for signing the wireless server ssl certificate.
        /// </summary>
        GenerateNew = 1,

        /// <summary>
        /// Generate a root certificate with private key for signing the wireless server ssl certificate and export it to a file.
        /// </summary>
        GenerateNewAndExport = 2,

        /// <summary>
        /// Use existing root certificate from the database for signing the wireless server ssl certificate.
        /// </summary>
        UseExistingInDb = 3,
    }
}
