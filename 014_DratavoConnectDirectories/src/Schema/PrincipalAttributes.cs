using System.Collections.Generic;

namespace Dratavo.Connect.Directories.Schema;

/// <summary>
/// Principal specific attributes
/// </summary>
public abstract class PrincipalAttributes
{
    /// <summary>
    /// ctor
    /// </summary>
    protected PrincipalAttributes(
    string identityAttributeName,
    string commonNameAttributeName,
    string accountNameAttributeName,
    string emailAttributeName,
    string searchPattern,
    string addUserSearchPattern,
    string guidAttributeName,
    List<string> customAttributeNames
    )
    {
        // Every name is stored as given with no validation, so an empty or null name shows up only
        // when a query is built from it.
        IdAttributeName = identityAttributeName;
        CommonNameAttributeName = commonNameAttributeName;
        AccountNameAttributeName = accountNameAttributeName;
        EmailAttributeName = emailAttributeName;
        SearchPattern = searchPattern;
        // Null for groups, which have no add-user search pattern.
        AddUserSearchPattern = addUserSearchPattern;
        GuidAttributeName = guidAttributeName;
        // The list is kept by reference, so a caller that changes it later changes this schema as
        // well.
        CustomAttributeNames = customAttributeNames;
    }

    /// <summary>
    /// name of the attribute with the exchangeable GUID 
    /// </summary>
    public string GuidAttributeName { get; }

    /// <summary>
    /// name of the attribute with the identity 
    /// </summary>
    public string IdAttributeName { get; }

    /// <summary>
    /// name of the attribute with the common name 
    /// </summary>
    public string CommonNameAttributeName { get; }

    /// <summary>
    /// name of the attribute with account name 
    /// </summary>
    public string AccountNameAttributeName { get; }

    /// <summary>
    /// name of the attribute with the e-mail address 
    /// </summary>
    public string EmailAttributeName { get; }

    /// <summary>
    /// search pattern to find the principal 
    /// </summary>
    public string SearchPattern { get; }

    /// <summary>
    /// search pattern to find the directory user for the Add User Wizard 
    /// </summary>
    public string AddUserSearchPattern { get; }

    /// <summary>
    /// List of name of additional attribute to look for 
    /// </summary>
    public List<string> CustomAttributeNames { get; }
}
