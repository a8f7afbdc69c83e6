/*
 * Holds a security group with its source, external ID, timestamps, and optional directory
 * connection and domain.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.Permissions
{
    public class SecurityGroup : IDatabaseEntity
    {
        public int Id { get; set; }
        public string Name { get; set; } = null!;
        public string Source { get; set; } = null!;
        public string ExternalId { get; set; } = null!;
        public DateTimeOffset Created { get; set; }
        public DateTimeOffset LastModified { get; set; }
        public int? LdapConnectionConfigurationId { get; set; }
        public string? DomainName { get; set; }

        /// <summary>
        /// Example: Id 4, Name Admins, Source S, ExternalId g1 and a null domain give "4 - Admins
        /// src:S ext:g1 domain:".
        /// </summary>
        public override string ToString()
        {
            return $"{Id} - {Name} src:{Source} ext:{ExternalId} domain:{DomainName}";
        }
    }
}
