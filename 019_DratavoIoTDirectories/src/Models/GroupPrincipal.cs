namespace Dratavo.IoT.Directories.Models;

/// <summary>
/// Represents a group principal in a directory store.
/// </summary>
public sealed class GroupPrincipal : PrincipalBase
{
    /// <summary>
    /// Initializes a new instance of the class.
    /// </summary>
    /// <param name="sid"> The SID. </param>
    /// <param name="distinguishedName"> The distinguished name. </param>
    /// <param name="accountName"> The account name. </param>
    /// <param name="displayName"> The display name. </param>
    /// <param name="emailAddress"> The email address. </param>
    public GroupPrincipal(string sid, string distinguishedName, string accountName, string displayName, string emailAddress) : base(sid, distinguishedName, accountName, displayName, emailAddress, string.Empty)
    {
    }
    
    /// <summary>
    /// Groups have no primary group, so an empty string is always passed for it in both
    /// constructors.
    /// </summary>
    public GroupPrincipal(string sid, string distinguishedName, string accountName, string displayName, string emailAddress, string guid) : base(sid, distinguishedName, accountName, displayName, emailAddress, string.Empty, guid)
    {
    }
}
