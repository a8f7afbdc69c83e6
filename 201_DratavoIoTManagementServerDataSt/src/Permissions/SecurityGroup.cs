/*
 * Describes a security group with its source, external id, domain and optional LDAP connection
 * link, plus created and modified times.
 */
using System;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.DataStructures.Permissions
{
    public class SecurityGroup : IDatabaseEntity
    {
        public int               Id                  { get; set; }
        public string            Name                { get; set; }
        public string            Source              { get; set; }
        public string            ExternalId          { get; set; }
        public DateTimeOffset    Created             { get; set; }
        public DateTimeOffset    LastModified        { get; set; }
        public int?              LdapConnectionConfigurationId { get; set; }
        public string            DomainName          { get; set; }

        /// <summary>
        /// Builds one line from id, name, source, external id and domain; null fields show as empty
        /// text, for example "3 - Ops src: ext: domain:".
        /// </summary>
        public override string ToString()
        {
            return $"{Id} - {Name} src:{Source} ext:{ExternalId} domain:{DomainName}";
        }
    }
}
