/*
 * CertificateHistory snapshots a certificate and its device links as history rows, and
 * CertificateHistoryDbView mirrors those rows with extra read-side state. Create builds one row
 * per device link, or a single row without a device when there are none. Each row copies the
 * certificate through the copy constructor and stamps DeletedDateTime with the current UTC time.
 */
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;

namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    public class CertificateHistory : CertificateBaseEntity
    {
        public CertificateHistory()
        {
        }

        /// <summary>
        /// Copies the descriptive, revocation and renewal fields but not Id, CertificateLocation,
        /// KeyLocation or KeyPassword. Id stays 0, and the source Id is kept in CertificateId
        /// instead.
        /// </summary>
        public CertificateHistory(CertificateBaseEntity certificate, string templateName)
        {
            CertificateId = certificate.Id;
            TemplateId = certificate.TemplateId;
            TemplateName = templateName;
            GeneratedDateTime = certificate.GeneratedDateTime;
            ExpirationDateTime = certificate.ExpirationDateTime;
            Category = certificate.Category;
            Format = certificate.Format;
            Thumbprint = certificate.Thumbprint;
            IssuedBy = certificate.IssuedBy;
            CommonName = certificate.CommonName;
            Description = certificate.Description;
            SerialNumber = certificate.SerialNumber;
            SubjectAlternativeNames = certificate.SubjectAlternativeNames;
            RevocationReason = certificate.RevocationReason;
            RevocationStatus = certificate.RevocationStatus;
            RevocationDateTime = certificate.RevocationDateTime;
            IsRenewed = certificate.IsRenewed;
            RenewDate = certificate.RenewDate;
            DeployDate = certificate.DeployDate;
            RenewOfCertificateId = certificate.RenewOfCertificateId;
            ErrorMessage = certificate.ErrorMessage;
            // The time is read once per constructor call, so rows built together by Create can
            // carry slightly different timestamps.
            DeletedDateTime = DateTimeOffset.UtcNow;
            DeleteOnDeploy = certificate.DeleteOnDeploy;
        }

        public int CertificateId { get; set; }

        public int? DeviceId { get; set; }

        public DeploymentStatus DeploymentStatus { get; set; }

        public DateTimeOffset? DeploymentDateTime { get; set; }

        public DateTimeOffset? AssociationDateTime { get; set; }

        public string TemplateName { get; set; }

        public DateTimeOffset? DeletedDateTime { get; set; }

        /// <summary>
        /// For example, a certificate with three DeviceToCertificates yields three rows that share
        /// the certificate fields, each with that link's DeviceId, association and deployment
        /// values. With a null or empty collection, the single row has DeviceId null and
        /// DeploymentStatus at its default.
        /// </summary>
        public static List<CertificateHistory> Create(Certificate cert, string templateName)
        {
            if (cert.DeviceToCertificates == null || cert.DeviceToCertificates.Count == 0)
            {
                return [new CertificateHistory(cert, templateName)];
            }

            return cert.DeviceToCertificates.Select(d => new CertificateHistory(cert, templateName)
            {
                DeviceId = d.DeviceId,
                AssociationDateTime = d.AssociationDateTime,
                DeploymentStatus = d.DeploymentStatus,
                DeploymentDateTime = d.DeploymentDateTime,
            }).ToList();
        }
    }

    /// <summary>
    /// Adds Deleted, DeviceName, Expired, ActiveStatus, RenewalStatus and a Device navigation to
    /// the history fields; this class only holds those values and does not compute them.
    /// </summary>
    public class CertificateHistoryDbView : CertificateBaseEntity
    {
        public CertificateHistoryDbView()
        {
        }

        public int CertificateId { get; set; }

        public int? DeviceId { get; set; }

        public DeploymentStatus DeploymentStatus { get; set; }

        public DateTimeOffset? DeploymentDateTime { get; set; }

        public DateTimeOffset? AssociationDateTime { get; set; }

        public string TemplateName { get; set; }

        public DateTimeOffset? DeletedDateTime { get; set; }

        public bool Deleted { get; set; }

        public string DeviceName { get; set; }

        public bool Expired { get; set; }

        public ActiveStatus ActiveStatus { get; set; }

        public RenewalStatus RenewalStatus { get; set; }

        public virtual Device Device { get; set; }
    }
}
