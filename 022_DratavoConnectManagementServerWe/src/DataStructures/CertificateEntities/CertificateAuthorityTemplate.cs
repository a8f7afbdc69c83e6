/*
 * Holds a certificate authority configuration, with its settings kept as a JSON string in
 * TemplateJson, the ids and dates of who created and last changed it, and an optional CloudLink
 * agent. JsonIgnore on the navigation properties keeps the related users, certificate templates
 * and agent out of JSON output.
 */
using Dratavo.Connect.ManagementServer.DataStructures.CloudLink;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    public class CertificateAuthorityTemplate : IDatabaseEntity
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public CAType AuthorityType { get; set; }

        public string TemplateJson { get; set; }

        public DateTimeOffset CreationDate { get; set; }

        public DateTimeOffset LastModifiedDate { get; set; }

        public int CreatedBy { get; set; }

        public int LastModifiedBy { get; set; }
        
        public int? CloudLinkAgentId { get; set; }

        [JsonIgnore]
        public virtual SecurityUser CreatedByUser { get; set; }

        [JsonIgnore]
        public virtual SecurityUser LastModifiedByUser { get; set; }

        [JsonIgnore]
        public virtual ICollection<CertificateTemplate> CertificateTemplates { get; set; }

        [JsonIgnore]
        public virtual CloudLinkAgent CloudLinkAgent { get; set; }

        /// <summary>
        /// Shallow copy: the navigation properties and the CertificateTemplates collection still
        /// reference the source's objects.
        /// </summary>
        public CertificateAuthorityTemplate Clone()
        {
            return (CertificateAuthorityTemplate)MemberwiseClone();
        }

        /// <summary>
        /// True only for CAType.ADCS; any other value yields false.
        /// </summary>
        public static bool HasCloudLinkSupport(CAType authType)
        {
            return authType == CAType.ADCS;
        }
    }
}
