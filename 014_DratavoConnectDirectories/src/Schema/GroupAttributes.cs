/*
 * Group schema settings: the shared principal attribute names plus the attributes for members and
 * nested groups. Groups get no add-user search pattern, passed as null despite the non-nullable
 * type, and an empty custom attribute list.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.Directories.Schema;

/// <summary>
/// Group specific attributes
/// </summary>
public class GroupAttributes : PrincipalAttributes
{
    /// <summary>
    /// ctor
    /// </summary>
    public GroupAttributes(
        string identityAttributeName,
        string commonNameAttributeName,
        string accountNameAttributeName,
        string emailAttributeName,
        string searchPattern,
        string memberAttributeName,
        string nestedGroupAttributeName,
        string guidAttributeName
        ) :
        base(identityAttributeName, commonNameAttributeName, accountNameAttributeName, emailAttributeName, searchPattern, null!, guidAttributeName, new List<string>())
    {
        // Both stored as given without checks.
        MemberAttributeName = memberAttributeName;
        NestedGroupAttributeName = nestedGroupAttributeName;
    }

    public string MemberAttributeName { get; }

    public string NestedGroupAttributeName { get; }
}
