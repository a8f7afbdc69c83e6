/*
 * Section an LDAP attribute belongs to, with Undefined as the zero default.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.Settings.Directories
{
    public enum LdapAttributeSection
    {
        Undefined,
        General,
        Group,
        User
    }
}
