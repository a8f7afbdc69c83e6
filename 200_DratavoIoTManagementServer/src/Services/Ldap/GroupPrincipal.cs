namespace Dratavo.IoT.ManagementServer.Services.Ldap;

/// <summary>
/// A group has no primary group, so both constructors pass an empty primary group id.
/// </summary>
public sealed class GroupPrincipal : PrincipalBase
{
	/// <summary>
	/// Initializes a new instance of the <see cref="GroupPrincipal" /> class.
	/// </summary>
	/// <param name="sid">The sid.</param>
	/// <param name="distinguishedName">The distinguished name.</param>
	/// <param name="accountName">Name of the account.</param>
	/// <param name="displayName">The display name of the user.</param>
	/// <param name="emailAddress">The email address.</param>
	public GroupPrincipal(string sid, string distinguishedName, string accountName, string displayName, string emailAddress)
		: base(sid, distinguishedName, accountName, displayName, emailAddress, string.Empty)
	{
	}

    /// <summary>
	/// Initializes a new instance of the <see cref="GroupPrincipal" /> class.
	/// </summary>
	/// <param name="sid">The sid.</param>
	/// <param name="distinguishedName">The distinguished name.</param>
	/// <param name="accountName">Name of the account.</param>
	/// <param name="displayName">The display name of the user.</param>
	/// <param name="emailAddress">The email address.</param>
	/// <param name="guid">The objectGUID of the object in Active Directory</param>
	public GroupPrincipal(string sid, string distinguishedName, string accountName, string displayName, string emailAddress, string guid)
		: base(sid, distinguishedName, accountName, displayName, emailAddress, string.Empty, guid)
	{
	}
}
