namespace Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories
{
    /// <summary>
    /// One schema attribute (Key = Value) of an LDAP connection, grouped by Section.
    /// </summary>
    public class LdapConfigurationAttribute : IDatabaseEntity
    {
        public int Id { get; set; }

        public int LdapConnectionId { get; set; }

        public LdapAttributeSection Section { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }
    }
}
