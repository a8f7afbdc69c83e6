/*
 * Named integer LDAP connection error codes, grouped as constants.
 */
namespace Dratavo.DirectoryServices.Model;
public static class LdapConnectionErrorCodes
{
    public const int InvalidLogOn = 49;
    public const int ServerUnavailable = 81;
}
