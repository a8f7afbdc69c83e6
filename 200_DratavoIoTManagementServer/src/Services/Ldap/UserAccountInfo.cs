/*
 * Plain struct pairing a user name and domain name with an EUserAccountType: Domain, Upn or
 * NameOnly.
 */
namespace Dratavo.IoT.ManagementServer.Services.Ldap;

public enum EUserAccountType
{
    Domain = 0,
    Upn = 1,
    NameOnly = 2
}

public struct UserAccountInfo
{
    public string UserName;
    public string DomainName;
    public EUserAccountType AccountType;
}
