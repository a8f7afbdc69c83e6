using System.Collections.Generic;

namespace Dratavo.IoT.Directories.Schema;

/// <summary>
/// Provides a access to the various principal schema defaults.
/// </summary>
public abstract class PrincipalAttributes(string identityAttributeName, string commonNameAttributeName, string accountNameAttributeName, string emailAttributeName, string searchPattern,string? addUserSearchPattern,string guidAttributeName, List<string> customAttributeNames)
{
    /// <summary>
    /// Unlike the other attribute names, this one carries no default and must be supplied by the
    /// caller.
    /// </summary>
    public string GuidAttributeName { get; } = guidAttributeName;
    
    /// <summary>
    /// Gets the default schema name of the id attribute.
    /// </summary>
    /// <value>
    /// The identity attribute name.
    /// </value>
    public string IdAttributeName { get; } = identityAttributeName;

    /// <summary>
    /// Gets the default schema name of the common name attribute.
    /// </summary>
    /// <value>
    /// The common name attribute name.
    /// </value>
    public string CommonNameAttributeName { get; } = commonNameAttributeName;

    /// <summary>
    /// Gets a default schema name of the account name attribute.
    /// </summary>
    /// <value>
    /// The account name attribute name.
    /// </value>
    public string AccountNameAttributeName { get; } = accountNameAttributeName;

    /// <summary>
    /// Gets the default schema name of the email attribute.
    /// </summary>
    /// <value>
    /// The email attribute name.
    /// </value>
    public string EmailAttributeName { get; } = emailAttributeName;

    /// <summary>
    /// Gets the search pattern.
    /// </summary>
    /// <value> A string stating the default search pattern. </value>
    public string SearchPattern { get; } = searchPattern;

    /// <summary>
    /// Nullable because GroupAttributes always passes null here; only UserAttributes supplies a
    /// value.
    /// </summary>
    public string? AddUserSearchPattern { get; } = addUserSearchPattern;

    /// <summary>
    /// The list is stored by reference, so changes made by the caller after construction are seen
    /// here.
    /// </summary>
    public List<string> CustomAttributeNames { get; } = customAttributeNames;
}
