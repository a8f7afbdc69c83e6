/*
 * Base for the user and group attribute maps. It stores, read-only, which directory attributes
 * hold identity, common name, account name, email and GUID, along with the search patterns and any
 * custom attribute names.
 */
namespace Dratavo.IoT.ManagementServer.Services.Ldap;

public abstract class PrincipalAttributes
{
    /// <summary>
    /// No argument is checked, so null passes through unchanged, as GroupAttributes does for
    /// AddUserSearchPattern.
    /// </summary>
    protected PrincipalAttributes(string identityAttributeName, string commonNameAttributeName, string accountNameAttributeName, string emailAttributeName, string searchPattern, string addUserSearchPattern, string guidAttributeName, List<string> customAttributeNames)
    {
        IdAttributeName = identityAttributeName;
        CommonNameAttributeName = commonNameAttributeName;
        AccountNameAttributeName = accountNameAttributeName;
        EmailAttributeName = emailAttributeName;
        SearchPattern = searchPattern;
        AddUserSearchPattern = addUserSearchPattern;
        GuidAttributeName = guidAttributeName;
        CustomAttributeNames = customAttributeNames;
    }

    public string GuidAttributeName { get; }

    public string IdAttributeName { get; }

    public string CommonNameAttributeName { get; }

    public string AccountNameAttributeName { get; }

    public string EmailAttributeName { get; }

    public string SearchPattern { get; }

    public string AddUserSearchPattern { get; }

    /// <summary>
    /// The list passed in is kept by reference, so later changes the caller makes to it show up
    /// here.
    /// </summary>
    public List<string> CustomAttributeNames { get; }
}
