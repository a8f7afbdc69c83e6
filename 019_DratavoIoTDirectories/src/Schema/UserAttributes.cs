using System.Collections.Generic;

namespace Dratavo.IoT.Directories.Schema;

/// <summary>
/// Creates an instance of <see cref="UserAttributes"/> class that represents the set of attributes which correspond to the user class type in Active Directory.
/// </summary>
public class UserAttributes(string identityAttributeName, string commonNameAttributeName, string accountNameAttributeName, string emailAttributeName, string searchPattern,string addUserSearchPattern, string userPrincipalNameAttributeName, string passwordLastSetTimeAttributeName, string firstNameAttributeName, string middleNameAttributeName, string lastNameAttributeName, string phoneNumberAttributeName, string ssoSearchPattern,string guidAttributeName, List<string> customAttributeNames):
    PrincipalAttributes(identityAttributeName, commonNameAttributeName, accountNameAttributeName, emailAttributeName, searchPattern, addUserSearchPattern, guidAttributeName, customAttributeNames)
{
    /// <summary>
    /// Gets default schema name of the user principal name attribute.
    /// </summary>
    /// <value> A string stating the default the user principal name attribute name. </value>
    public string UserPrincipalNameAttributeName { get; } = userPrincipalNameAttributeName;

    /// <summary>
    /// Gets the name of the password last set time attribute.
    /// </summary>
    /// <value>
    /// The name of the password last set time attribute.
    /// </value>
    public string PasswordLastSetTimeAttributeName { get; } = passwordLastSetTimeAttributeName;

    /// <summary>
    /// Gets the first name attribute.
    /// </summary>
    /// <value> A string stating the default first name attribute. </value>
    public string FirstNameAttributeName { get; } = firstNameAttributeName;

    /// <summary>
    /// Gets the middle name attribute.
    /// </summary>
    /// <value> A string stating the default middle name attribute. </value>
    public string MiddleNameAttributeName { get; } = middleNameAttributeName;

    /// <summary>
    /// Gets the last name attribute.
    /// </summary>
    /// <value> A string stating the default last name attribute. </value>
    public string LastNameAttributeName { get; } = lastNameAttributeName;

    /// <summary>
    /// Gets the phone number attribute.
    /// </summary>
    /// <value> A string stating the default phone number attribute. </value>
    public string PhoneNumberAttributeName { get; } = phoneNumberAttributeName;

    /// <summary>
    /// Gets the SSO Search pattern.
    /// </summary>
    /// <value> A string stating the default SSO search pattern. </value>
    public string SsoSearchPattern { get; } = ssoSearchPattern;
}
