/*
 * Stores the settings of one identity connection: client and SCIM credentials, SSO login and
 * logout URLs, a signing certificate, metadata source and flags. It can be copied and printed.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public class IdentitySettings : IDatabaseEntity
    {
        public int Id { get; set; }
        public bool Enabled { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string IdentityUri { get; set; }
        public string CertificateBase64 { get; set; }
        public string ScimClientId { get; set; }
        public string ScimClientSecret { get; set; }
        public string Type { get; set; }
        public string EntityId { get; set; }
        public string SSOLoginUrl { get; set; }
        public string SSOLogoutUrl { get; set; }
        public string IDPSigningCertificateBase64 { get; set; }
        public string IDPSigningCertificateFilename { get; set; }
        public bool MigrateTo22Required { get; set; }
        public string Name { get; set; }
        public bool AutoCreateGroups { get; set; }
        public string MetadataUrl { get; set; }
        public string MetadataFileName { get; set; }

        /// <summary>
        /// Makes a shallow copy; the members are strings, bools and an int, so reassigning a
        /// property on the copy does not affect the original.
        /// </summary>
        public IdentitySettings Clone()
        {
            return (IdentitySettings)MemberwiseClone();
        }

        /// <summary>
        /// Lists identifying and behavioural fields only; ClientId, both secrets, certificate data,
        /// SSO URLs and file names are not included in the text.
        /// </summary>
        public override string ToString()
        {
            return
                $"IdentitySettings Id:{Id} Name:{Name} enabled:{Enabled} identityUri:{IdentityUri} type:{Type} entityId:{EntityId} autoCreateGroups:{AutoCreateGroups} metadataUrl:{MetadataUrl}";
        }
    }
}
