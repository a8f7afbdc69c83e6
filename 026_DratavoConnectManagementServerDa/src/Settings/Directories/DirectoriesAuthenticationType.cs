namespace Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories
{
    /// <summary>
    /// Anonymous is the zero default.
    /// </summary>
    public enum DirectoriesAuthenticationType
    {
        Anonymous = 0,
        Basic = 1,
        Negotiate = 2,
        // Windows NTLM bind: the EF column default; connections treat it like Negotiate.
        NTLM = 3,
        // LDAP simple bind, the name the connection code uses for Basic.
        Simple = Basic
    }
}
