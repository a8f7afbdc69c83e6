/*
 * Extends the shared attribute names with user-only ones: user principal name, password-last-set
 * time, first, middle and last name, phone number, and a separate search pattern named for SSO.
 * All values are set once in the constructor and exposed read-only.
 */
namespace Dratavo.IoT.ManagementServer.Services.Ldap;

public class UserAttributes : PrincipalAttributes
{
    /// <summary>
    /// Parameters that PrincipalAttributes also takes go to the base constructor, and the user-only
    /// ones are kept here. Unlike groups, users get both their add-user search pattern and their
    /// custom attribute list from the caller.
    /// </summary>
    public UserAttributes(
        string identityAttributeName,
        string commonNameAttributeName,
        string accountNameAttributeName,
        string emailAttributeName,
        string searchPattern,
        string addUserSearchPattern,
        string userPrincipalNameAttributeName,
        string passwordLastSetTimeAttributeName,
        string firstNameAttributeName,
        string middleNameAttributeName,
        string lastNameAttributeName,
        string phoneNumberAttributeName,
        string ssoSearchPattern,
        string guidAttributeName,
        List<string> customAttributeNames)
            : base(
                identityAttributeName,
                commonNameAttributeName,
                accountNameAttributeName,
                emailAttributeName,
                searchPattern,
                addUserSearchPattern,
                guidAttributeName,
                customAttributeNames)
    {
        UserPrincipalNameAttributeName = userPrincipalNameAttributeName;
        PasswordLastSetTimeAttributeName = passwordLastSetTimeAttributeName;
        FirstNameAttributeName = firstNameAttributeName;
        MiddleNameAttributeName = middleNameAttributeName;
        LastNameAttributeName = lastNameAttributeName;
        PhoneNumberAttributeName = phoneNumberAttributeName;
        SsoSearchPattern = ssoSearchPattern;
    }

    public string UserPrincipalNameAttributeName { get; }

    public string PasswordLastSetTimeAttributeName { get; }

    public string FirstNameAttributeName { get; }

    public string MiddleNameAttributeName { get; }

    public string LastNameAttributeName { get; }

    public string PhoneNumberAttributeName { get; }

    public string SsoSearchPattern { get; }
}
