/*
 * Selects whether an LDAP search matches users, groups, or both (zero).
 */
namespace Dratavo.HelpDesk.Framework.Client.MobiControl
{
    public enum LdapSearchType : int
    {
        Both = 0,
        User = 1,
        Group = 2
    }
}
