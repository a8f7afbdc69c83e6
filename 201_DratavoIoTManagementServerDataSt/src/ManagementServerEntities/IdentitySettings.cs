/*
 * Holds one identity provider configuration: client credentials, provider URI and certificates,
 * SCIM credentials, SSO login and logout URLs, metadata location, and flags for enablement, group
 * auto-creation and a migration marker.
 */
using System;

namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    public class IdentitySettings : IDatabaseEntity
    {
        public int Id { get; set; } // surrogate key not using IdentitySettingsConstants.IdentitySettingsId

        public bool Enabled { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string IdentityUri { get; set; }

        /// <summary>
        /// Certificate fields hold Base64 text rather than raw bytes, so callers convert them
        /// before use.
        /// </summary>
        public string CertificateBase64 { get; set; }

        public string ScimClientId { get; set; }

        public string ScimClientSecret { get; set; }

        public string Type { get; set; }

        public string EntityId { get; set; }

        public string SSOLoginUrl { get; set; }

        public string SSOLogoutUrl { get; set; }

        public string IDPSigningCertificateBase64 { get; set; }

        public string IDPSigningCertificateFilename { get; set; }

        /// <summary>
        /// A plain stored flag; nothing in this class sets or reads it.
        /// </summary>
        public bool MigrateTo22Required { get; set; }

        public string Name { get; set; }

        public bool AutoCreateGroups { get; set; }

        public string MetadataUrl { get; set; }

        public string MetadataFileName { get; set; }

        /// <summary>
        /// Shallow copy via MemberwiseClone; every field is a string, bool or int, so the copy
        /// shares no mutable state with the original.
        /// </summary>
        public IdentitySettings Clone() => (IdentitySettings) MemberwiseClone();

        /// <summary>
        /// Description of this object, used for logging
        /// </summary>
        /// <returns>The description</returns>
        public override string ToString()
            => $"{nameof(IdentitySettings)} Id:{Id} Name:{Name} enabled:{Enabled} identityUri:{IdentityUri} type:{Type} " +
               $"entityId:{EntityId} autoCreateGroups:{AutoCreateGroups} metadataUrl:{MetadataUrl}";
    }
}
