namespace Dratavo.DirectoryServices.Model;

/// <summary>
/// Values are explicit and not contiguous; keep existing numbers when adding members.
/// </summary>
public enum AuthenticationType
{
    /// <summary>
    ///     Uses anonymous access to connect to the directory.
    /// </summary>
    Anonymous = 0,

    /// <summary>
    /// Uses the basic authentication to connect to the directory.
    /// </summary>
    Basic = 1,

    /// <summary>
    ///     Uses the negotiate authentication to connect to the directory.
    /// </summary>
    Negotiate = 2,

    /// <summary>
    /// Uses Kerberos Authentication.
    /// </summary>
    Kerberos = 9
}
