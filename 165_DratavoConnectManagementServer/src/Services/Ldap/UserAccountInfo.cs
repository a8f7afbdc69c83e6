/*
 * Pairs a user name and a domain name with a tag that says which account form they describe.
 */
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;

namespace Dratavo.Connect.ManagementServer.Services.Ldap;

public struct UserAccountInfo
{
    public string UserName;

    public string DomainName;

    public EUserAccountType AccountType;
}

public enum EUserAccountType
{
    Domain = 0,
    Upn = 1,
    NameOnly = 2

}
