using System.Collections.Generic;

namespace Dratavo.IoT.Directories.Schema;

/// <summary>
/// Provides a access to the various group schema defaults.
/// </summary>
public class GroupAttributes(string identityAttributeName, string commonNameAttributeName, string accountNameAttributeName, string emailAttributeName, string searchPattern, string memberAttributeName, string nestedGroupAttributeName, string guidAttributeName):
    PrincipalAttributes(identityAttributeName, commonNameAttributeName, accountNameAttributeName, emailAttributeName, searchPattern, null, guidAttributeName, new List<string>())
{
    /// <summary>
    /// Gets the default schema name of the member attribute.
    /// </summary>
    /// <value>
    /// The member attribute name.
    /// </value>
    public string MemberAttributeName { get; } = memberAttributeName;

    /// <summary>
    /// Gets the default schema name of the nested group attribute.
    /// </summary>
    /// <value>
    /// The nested group attribute name.
    /// </value>
    public string NestedGroupAttributeName { get; } = nestedGroupAttributeName;
}
