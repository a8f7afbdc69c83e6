/*
 * Directory service kinds. Test is negative, Undefined is zero, and ActiveDirectory takes 1
 * implicitly.
 */
namespace Dratavo.Connect.Common.Directories;

public enum DirectoriesProviderType
{
    Test = -10,
    Undefined = 0,
    ActiveDirectory,
    Ldap = 2,
    OPEN_LDAP = 3,
}
