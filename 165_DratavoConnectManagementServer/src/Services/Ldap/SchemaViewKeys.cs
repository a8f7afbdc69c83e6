namespace Dratavo.Connect.ManagementServer.Services.Ldap;

/// <summary>
/// Each key's value equals its own name through nameof, so renaming a constant also changes the
/// stored key it matches and breaks lookups against saved settings.
/// </summary>
public class SchemaViewKeys
{
    /// <summary>
    /// Attribute that contains the object's class name.
    /// </summary>
    public const string GeneralAttributesObjectClassAttributeNameObjectClass = nameof(GeneralAttributesObjectClassAttributeNameObjectClass);

    /// <summary>Attribute value for a group's class name.</summary>
    public const string GeneralAttributesObjectClassGroupAttributeValueObjectClassGroupAttribute = nameof(GeneralAttributesObjectClassGroupAttributeValueObjectClassGroupAttribute);

    /// <summary>
    /// Attribute value for a user's class name.
    /// </summary>
    public const string GeneralAttributesObjectClassUserAttributeValueObjectClassUserAttribute = nameof(GeneralAttributesObjectClassUserAttributeValueObjectClassUserAttribute);

    /// <summary>
    /// Group's unique identifier attribute.
    /// </summary>
    public const string GroupAttributesIdAttributeNameIdentifier = nameof(GroupAttributesIdAttributeNameIdentifier);

    /// <summary>
    /// Group's unique identifier GUID attribute.
    /// </summary>
    public const string GroupAttributesGuidAttributeNameIdentifier = nameof(GroupAttributesGuidAttributeNameIdentifier);

    /// <summary>
    /// Group's display name attribute.
    /// </summary>
    public const string GroupAttributesCommonNameAttributeNameCommonName = nameof(GroupAttributesCommonNameAttributeNameCommonName);

    /// <summary>
    /// Group's account name attribute.
    /// </summary>
    public const string GroupAttributesAccountNameAttributeNameAccountName = nameof(GroupAttributesAccountNameAttributeNameAccountName);

    /// <summary>
    /// Group's email attribute.
    /// </summary>
    public const string GroupAttributesEmailAttributeNameEmail = nameof(GroupAttributesEmailAttributeNameEmail);

    /// <summary>
    /// Group's search pattern used by authentication.
    /// </summary>
    public const string GroupAttributesSearchPatternAuthenticationSearchPattern = nameof(GroupAttributesSearchPatternAuthenticationSearchPattern);

    /// <summary>
    /// Group's members list attribute.
    /// </summary>
    public const string GroupAttributesMemberAttributeNameMember = nameof(GroupAttributesMemberAttributeNameMember);

    /// <summary>
    /// Attribute to list a nested group's members.
    /// </summary>
    public const string GroupAttributesNestedGroupAttributeNameNestedGroup = nameof(GroupAttributesNestedGroupAttributeNameNestedGroup);

    /// <summary>
    /// Defines the root directory service entry's attribute name for the default naming context.
    /// </summary>
    public const string RootDseAttributesDefaultNamingContextAttributeNameDefaultNamingContext = nameof(RootDseAttributesDefaultNamingContextAttributeNameDefaultNamingContext);

    /// <summary>
    /// User's unique identifier attribute.
    /// </summary>
    public const string UserAttributesIdAttributeNameIdentifier = nameof(UserAttributesIdAttributeNameIdentifier);

    /// <summary>
    /// User's unique identifier GUID attribute.
    /// </summary>
    public const string UserAttributesGuidAttributeNameIdentifier = nameof(UserAttributesGuidAttributeNameIdentifier);

    /// <summary>
    /// User's display name attribute.
    /// </summary>
    public const string UserAttributesCommonNameAttributeNameCommonName = nameof(UserAttributesCommonNameAttributeNameCommonName);

    /// <summary>
    /// User's account name attribute.
    /// </summary>
    public const string UserAttributesAccountNameAttributeNameAccountName = nameof(UserAttributesAccountNameAttributeNameAccountName);

    /// <summary>
    /// User's email attribute.
    /// </summary>
    public const string UserAttributesEmailAttributeNameEmail = nameof(UserAttributesEmailAttributeNameEmail);

    /// <summary>
    /// User's search pattern used during authentication.
    /// </summary>
    public const string UserAttributesSearchPatternAuthenticationSearchPattern = nameof(UserAttributesSearchPatternAuthenticationSearchPattern);

    /// <summary>
    /// User's search pattern used to add new users.
    /// </summary>
    public const string UserAttributesAddUserSearchPatternAddUserSearchPattern = nameof(UserAttributesAddUserSearchPatternAddUserSearchPattern);

    /// <summary>
    /// User's search pattern used during SSO Authentication.
    /// </summary>
    public const string UserAttributesSsoSearchPatternSSOUserSearchPattern = nameof(UserAttributesSsoSearchPatternSSOUserSearchPattern);

    /// <summary>
    /// User's user principal name attribute.
    /// </summary>
    public const string UserAttributesUserPrincipalNameAttributeNameUserPrincipalName = nameof(UserAttributesUserPrincipalNameAttributeNameUserPrincipalName);

    /// <summary>
    /// User's password last set time attribute.
    /// </summary>
    public const string UserAttributesPasswordLastSetTimeAttributeNamePasswordLastSet = nameof(UserAttributesPasswordLastSetTimeAttributeNamePasswordLastSet);

    /// <summary>
    /// User's first name attribute.
    /// </summary>
    public const string UserAttributesFirstNameAttributeNameFirstName = nameof(UserAttributesFirstNameAttributeNameFirstName);

    /// <summary>
    /// User's middle name attribute.
    /// </summary>
    public const string UserAttributesMiddleNameAttributeNameMiddleName = nameof(UserAttributesMiddleNameAttributeNameMiddleName);

    /// <summary>
    /// User's last name attribute.
    /// </summary>
    public const string UserAttributesLastNameAttributeNameLastName = nameof(UserAttributesLastNameAttributeNameLastName);

    /// <summary>
    /// User's phone number attribute.
    /// </summary>
    public const string UserAttributesPhoneNumberAttributeNamePhoneNumber = nameof(UserAttributesPhoneNumberAttributeNamePhoneNumber);

    /// <summary>
    /// User's first custom attribute name.
    /// </summary>
    public const string UserAttributesCustomAttributeNamesCustomAttribute1 = nameof(UserAttributesCustomAttributeNamesCustomAttribute1);

    /// <summary>
    /// User's second custom attribute name.
    /// </summary>
    public const string UserAttributesCustomAttributeNamesCustomAttribute2 = nameof(UserAttributesCustomAttributeNamesCustomAttribute2);

    /// <summary>
    /// User's third custom attribute name.
    /// </summary>
    public const string UserAttributesCustomAttributeNamesCustomAttribute3 = nameof(UserAttributesCustomAttributeNamesCustomAttribute3);
}
