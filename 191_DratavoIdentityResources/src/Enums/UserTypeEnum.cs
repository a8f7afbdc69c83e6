/*
 * Classifies user and group records by source (database, LDAP, identity provider, Azure AD) with
 * values 1 to 10.
 */
namespace Dratavo.Identity.Resources.Enums
{
    public enum UserTypeEnum
    {
        DBUSER = 1,
        LDAPUSER = 2,
        DBGROUP = 3,
        LDAPGROUP = 4,
        IDPGROUP = 5,
        LDAPGROUPUSER = 6,
        IDPGROUPUSER = 7,
        AZUREADUSER = 8,
        AZUREADGROUPUSER = 9,
        AZUREADGROUP = 10
    }
}
