using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Connect.Common.Directories;
using Dratavo.Connect.ManagementServer.DataStructures.CloudLink;

namespace Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories
{
    /// <summary>
    /// A directory (LDAP / Active Directory) connection with its schema attributes; reached directly
    /// or through a CloudLink agent. Declared here, not in DataStructures, because CloudLinkAgent lives
    /// in WebEntities, which DataStructures cannot reference.
    /// </summary>
    public class LdapConnectionConfiguration : IDatabaseEntity, ICloneable
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Server { get; set; }

        public int Port { get; set; }

        public DirectoriesEncryptionType DirectoriesEncryptionType { get; set; }

        public DirectoriesAuthenticationType DirectoriesAuthenticationType { get; set; }

        public bool AcceptUntrustedCertificate { get; set; }

        public string UserName { get; set; }

        public string UserPassword { get; set; }

        public string RootContainer { get; set; }

        public DirectoriesProviderType ProviderType { get; set; }

        public bool FollowReferrals { get; set; }

        public bool FollowStaticReferrals { get; set; }

        public Guid DirectoryReferenceId { get; set; }

        public string RootCertificatePem { get; set; }

        public DateTimeOffset LastModified { get; set; }

        public bool IsActive { get; set; }

        public int? CloudLinkAgentId { get; set; }

        public virtual CloudLinkAgent CloudLinkAgent { get; set; }

        public virtual List<LdapConfigurationAttribute> LdapConfigurationAttributes { get; set; } = new List<LdapConfigurationAttribute>();

        /// <summary>
        /// Shallow copy of the values; the attribute list is copied so that later changes to this
        /// connection's attributes do not show in the copy.
        /// </summary>
        public object Clone()
        {
            var clone = (LdapConnectionConfiguration)MemberwiseClone();
            clone.LdapConfigurationAttributes = LdapConfigurationAttributes?.ToList();
            return clone;
        }
    }
}
