/*
 * Shared base for certificate records, holding storage locations, key data, issuance, revocation
 * and renewal fields. Four computed properties derive file-store values from CertificateLocation
 * and KeyLocation: the file names come from GetFileName and the tokens from
 * FileStoreUrlParser.ExtractToken.
 */
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using Dratavo.Connect.ManagementServer.DataStructures.Common;

namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    public abstract class CertificateBaseEntity : IDatabaseEntity
    {
        public int Id { get; set; }

        public string CertificateLocation { get; set; }

        public string KeyLocation { get; set; }

        public string KeyPassword { get; set; }

        public CertificateFormat Format { get; set; }

        public int? TemplateId { get; set; }

        public string Thumbprint { get; set; }

        public string IssuedBy { get; set; }

        public string CommonName { get; set; }

        public DateTimeOffset GeneratedDateTime { get; set; }

        public DateTimeOffset ExpirationDateTime { get; set; }

        public CertificateCategory Category { get; set; }

        public string Description { get; set; }

        public RevocationStatus RevocationStatus { get; set; }
        
        public RevocationReason RevocationReason { get; set; }

        public DateTimeOffset? RevocationDateTime { get; set; }

        public string SerialNumber { get; set; }

        public string? SubjectAlternativeNames { get; set; }

        public bool IsRenewed { get; set; }

        public int? RenewOfCertificateId { get; set; }

        public DateTimeOffset? RenewDate { get; set; }

        public DateTimeOffset? DeployDate { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the certificate is deleted on deployment.
        /// </summary>
        public bool DeleteOnDeploy { get; set; }

        /// <summary>
        /// Recomputed on every read from CertificateLocation; it is null when the location is null,
        /// empty or has no text after its last slash.
        /// </summary>
        public string CertificateFileNameInFileStore
        {
            get
            {
                return GetFileName(CertificateLocation);
            }
        }

        public string KeyFileNameInFileStore
        {
            get
            {
                return GetFileName(KeyLocation);
            }
        }

        /// <summary>
        /// These token properties rely on FileStoreUrlParser rather than GetFileName, so their
        /// handling of null or odd locations follows that parser.
        /// </summary>
        public string CertificateFileTokenInFileStore
        {
            get
            {
                return FileStoreUrlParser.ExtractToken(CertificateLocation);
            }
        }

        public string KeyFileTokenInFileStore
        {
            get
            {
                return FileStoreUrlParser.ExtractToken(KeyLocation);
            }
        }

        /// <summary>
        /// Returns the text after the last '/'. For example, "store/certs/a.pem" gives "a.pem",
        /// while "a.pem" with no slash and "store/certs/" with a trailing slash both give null.
        /// </summary>
        public static string? GetFileName(string certLocation)
        {
            if (string.IsNullOrEmpty(certLocation))
            {
                return null;
            }
            var lastSlash = certLocation.LastIndexOf('/');
            // The check lastSlash == Length - 1 catches a trailing slash, where the slice would be
            // an empty string; returning null there means callers get either a real name or null.
            return (lastSlash == -1 || lastSlash == certLocation.Length - 1) ? null : certLocation[(lastSlash + 1)..];
        }
    }
}
