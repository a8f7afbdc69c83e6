/*
 * Extends the shared attribute names with the names of a group's member attribute and its
 * nested-group attribute.
 */
namespace Dratavo.IoT.ManagementServer.Services.Ldap;

public class GroupAttributes : PrincipalAttributes
{
	/// <summary>
	/// Groups pass null for the add-user search pattern and an empty custom attribute list, so
	/// those base members hold nothing for groups.
	/// </summary>
	public GroupAttributes(string identityAttributeName, string commonNameAttributeName, string accountNameAttributeName, string emailAttributeName, string searchPattern, string memberAttributeName, string nestedGroupAttributeName, string guidAttributeName)
		: base(identityAttributeName, commonNameAttributeName, accountNameAttributeName, emailAttributeName, searchPattern, null, guidAttributeName, [])
	{
		MemberAttributeName = memberAttributeName;
		NestedGroupAttributeName = nestedGroupAttributeName;
	}

	public string MemberAttributeName { get; }

    public string NestedGroupAttributeName { get; }
}
