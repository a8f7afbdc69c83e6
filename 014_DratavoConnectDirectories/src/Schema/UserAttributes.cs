using System.Collections.Generic;

namespace Dratavo.Connect.Directories.Schema;

/// <summary>
/// User specific attributes
/// </summary>
public class UserAttributes : PrincipalAttributes
{
    /// <summary>
    /// ctor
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
        List<string> customAttributeNames
        ) :
        base(identityAttributeName, commonNameAttributeName, accountNameAttributeName, emailAttributeName, searchPattern, addUserSearchPattern, guidAttributeName, customAttributeNames)
    {
        // These user-only names are stored unchecked, the same as the base names.
        UserPrincipalNameAttributeName = userPrincipalNameAttributeName;
        PasswordLastSetTimeAttributeName = passwordLastSetTimeAttributeName;
        FirstNameAttributeName = firstNameAttributeName;
        MiddleNameAttributeName = middleNameAttributeName;
        LastNameAttributeName = lastNameAttributeName;
        PhoneNumberAttributeName = phoneNumberAttributeName;
        // The pattern uses the {sam} and {domain} placeholders, which are filled in when the SSO
        // search runs.
        SsoSearchPattern = ssoSearchPattern;
    }

    /// <summary>
    /// name of the attribute with the UPN of the user
    /// </summary>
    public string UserPrincipalNameAttributeName { get; }

    /// <summary>
    /// name of the attribute attribute with the last password set time 
    /// </summary>
    public string PasswordLastSetTimeAttributeName { get; }

    /// <summary>
    /// name of the attribute with the first name of the user
    /// </summary>
    public string FirstNameAttributeName { get; }

    /// <summary>
    /// name of the attribute with the middle name of the user
    /// </summary>
    public string MiddleNameAttributeName { get; }

    /// <summary>
    /// name of the attribute with the last name of the user
    /// </summary>
    public string LastNameAttributeName { get; }

    /// <summary>
    /// name of the attribute with the phone of the user
    /// </summary>
    public string PhoneNumberAttributeName { get; }

    /// <summary>
    /// search pattern to find the user during the SSO for the LDAP directory. Use the {sam} and {domain} place holders for the values
    /// </summary>
    public string SsoSearchPattern { get; }
}
