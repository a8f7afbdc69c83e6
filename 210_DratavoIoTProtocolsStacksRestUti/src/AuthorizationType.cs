namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    /// <summary>
    /// Numbers are explicit; keep them when adding entries so existing values stay the same.
    /// </summary>
    public enum AuthorizationType
    {
        NoSecurity = 0,
        Basic = 1,
        OAth2AuthCode = 2,
        OAth2Implicit = 3,
        OAth2ResOwnerCred = 4,
        Oath2ClientCred = 5,
        Token = 6
    }
}
