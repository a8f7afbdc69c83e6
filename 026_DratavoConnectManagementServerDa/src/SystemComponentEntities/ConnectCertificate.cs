using Dratavo.Connect.Common.Certificate;
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    /// <summary>
    /// Stored certificate record. CertificateType, Protocol and Component are strings here, unlike
    /// the enums used by ClusterComponentCertificateData.
    /// </summary>
    public class ConnectCertificate : IDatabaseEntity
    {
        public int Id { get; set; }
        public string CertificateType { get; set; }
        public string FileName { get; set; }
        public string Password { get; set; }
        public DateTimeOffset UploadedTimeStamp { get; set; }
        public string Thumbprint { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// Nullable, so a record may have no known expiry.
        /// </summary>
        public DateTimeOffset? ExpiryDate { get; set; }
        public string Label { get; set; }
        public string Protocol { get; set; }
        public string Component { get; set; }
        public bool IsDeployed { get; set; }
        public string RootCertificateThumbprint { get; set; }
        public bool ReadyToSwitch { get; set; }
        public string ComponentConnectedTo { get; set; }
        public bool CertificateActionFailed { get; set; }
        /// <summary>
        /// Raw certificate bytes kept in the row.
        /// </summary>
        public byte[] Content { get; set; }
        public string ComponentId { get; set; }
        /// <summary>
        /// Holds a thumbprint as a string, like RootCertificateThumbprint.
        /// </summary>
        public string LinkedRootCertificateThumbprint { get; set; }
        public bool IsFromTrustStore { get; set; }

        /// <summary>
        /// RSA key length in bits, as reported by the underlying certificate's public key. Populated
        /// when an imported certificate is parsed (and backfilled on startup for certificates
        /// imported before this column existed). Null when unknown.
        /// </summary>
        public int? KeyLengthBits { get; set; }

        /// <summary>
        /// Public key algorithm family reported by the underlying certificate. Currently only RSA is
        /// emitted by certificates created via the Testing Certificate or imported through CA; the
        /// enum is open for future ECDSA / EdDSA support. Stored as a string so the column remains
        /// readable even if the enum is extended; conversion happens at the entity-to-dashboard
        /// boundary (see <see cref="ConnectCertificateMapper"/>). Defaults to <see cref="CertificateKeyAlgorithm.Unknown"/>
        /// for rows imported before this column existed until
        /// <see cref="Dratavo.Connect.ManagementServer.Repository.Certificates.CertificateKeyAlgorithmBackfillMigration"/>
        /// has run, or indefinitely if parsing fails on the underlying certificate.
        /// </summary>
        public CertificateKeyAlgorithm KeyAlgorithm { get; set; }

        /// <summary>
        /// Shallow copy, so the clone shares the Content byte array and all reference fields with
        /// the original. Changing the bytes in one changes both.
        /// </summary>
        public ConnectCertificate Clone()
        {
            return (ConnectCertificate)MemberwiseClone();
        }
    }
}
