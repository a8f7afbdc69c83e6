/*
 * Supplies a built-in default attribute map for an Active Directory style LDAP schema, grouped
 * into general, group and user sections. Each entry pairs a long key string with either an LDAP
 * attribute name or a search filter, plus a human-readable label. The data is all static and built
 * once when the class is first used. The filters carry a {0} placeholder in composite-format
 * style, which is where a search term goes.
 */
using Dratavo.Connect.ManagementServer.WebEntities.Directories;

namespace Dratavo.Connect.ManagementServer.Services.Ldap;

/// <summary>
/// Holds one shared, ready-made schema description rather than building it per request.
/// </summary>
public class LdapDefaultSchemas
{
    /// <summary>
    /// Being static readonly, every reader gets this same instance; readonly only stops the field
    /// being reassigned, not its lists or entries being changed. General attributes cover the
    /// object class name, the class values that mark a group or a user, and the root DSE naming
    /// context. Group and user entries both use objectSid as the first identifier and objectGuid as
    /// the second. Group member and nested group both map to "member". Filters ending in {0}* match
    /// by prefix, while the user authentication filter matches {0} exactly on sAMAccountName or
    /// userPrincipalName. The three custom user attributes have a null attribute name and only a
    /// label.
    /// </summary>
    public static readonly LdapSchemaDefaultView ActiveDirectory = new()
    {
        GeneralAttributes =
        [
            new LdapSchemaDefaultAttributeView(
                "GeneralAttributesObjectClassAttributeNameObjectClass",
                "objectClass",
                "Object Class"),
            new LdapSchemaDefaultAttributeView(
                "GeneralAttributesObjectClassGroupAttributeValueObjectClassGroupAttribute",
                "group",
                "Object Class Group Attribute"),
            new LdapSchemaDefaultAttributeView(
                "GeneralAttributesObjectClassUserAttributeValueObjectClassUserAttribute",
                "user",
                "Object Class User Attribute"),
            new LdapSchemaDefaultAttributeView(
                "RootDseAttributesDefaultNamingContextAttributeNameDefaultNamingContext",
                "defaultNamingContext",
                "Default Naming Context")
        ],
        GroupAttributes =
        [
            new LdapSchemaDefaultAttributeView(
                "GroupAttributesIdAttributeNameIdentifier",
                "objectSid",
                "Identifier 1"),
            new LdapSchemaDefaultAttributeView(
                "GroupAttributesGuidAttributeNameIdentifier",
                "objectGuid",
                "Identifier 2"),
            new LdapSchemaDefaultAttributeView(
                "GroupAttributesCommonNameAttributeNameCommonName",
                "cn",
                "Common Name"),
            new LdapSchemaDefaultAttributeView(
                "GroupAttributesAccountNameAttributeNameAccountName",
                "sAMAccountName",
                "Account Name"),
            new LdapSchemaDefaultAttributeView(
                "GroupAttributesEmailAttributeNameEmail",
                "mail",
                "Email"),
            new LdapSchemaDefaultAttributeView(
                "GroupAttributesSearchPatternAuthenticationSearchPattern",
                "(&(objectClass=group)(groupType:1.2.840.113556.1.4.803:=-2147483648)(|(sAMAccountName={0}*)(cn={0}*)))",
                "Authentication Search Pattern"),
            new LdapSchemaDefaultAttributeView(
                "GroupAttributesMemberAttributeNameMember",
                "member",
                "Member"),
            new LdapSchemaDefaultAttributeView(
                "GroupAttributesNestedGroupAttributeNameNestedGroup",
                "member",
                "Nested Group")
        ],
        UserAttributes =
        [
            new LdapSchemaDefaultAttributeView(
                "UserAttributesIdAttributeNameIdentifier",
                "objectSid",
                "Identifier 1"),
            new LdapSchemaDefaultAttributeView(
                "UserAttributesGuidAttributeNameIdentifier",
                "objectGuid",
                "Identifier 2"),
            new LdapSchemaDefaultAttributeView(
                "UserAttributesCommonNameAttributeNameCommonName",
                "cn",
                "Common Name"),
            new LdapSchemaDefaultAttributeView(
                "UserAttributesAccountNameAttributeNameAccountName",
                "sAMAccountName",
                "Account Name"),
            new LdapSchemaDefaultAttributeView(
                "UserAttributesEmailAttributeNameEmail",
                "mail",
                "Email"),
            new LdapSchemaDefaultAttributeView(
                "UserAttributesSearchPatternAuthenticationSearchPattern",
                "(&(objectClass=user)(|(sAMAccountName={0})(userPrincipalName={0})))",
                "Authentication Search Pattern"),
            new LdapSchemaDefaultAttributeView(
                "UserAttributesAddUserSearchPatternAddUserSearchPattern",
                "(&(objectClass=user)(|(sAMAccountName={0}*)(cn={0}*)(userPrincipalName={0}*)))",
                "Add User Search Pattern"),
            new LdapSchemaDefaultAttributeView(
                "UserAttributesSsoSearchPatternSSOUserSearchPattern",
                "(&(objectClass=user)(objectCategory=person)(!(userAccountControl:1.2.840.113556.1.4.803:=2))(mail={0}))",
                "SSO User Search Pattern"),
            new LdapSchemaDefaultAttributeView(
                "UserAttributesUserPrincipalNameAttributeNameUserPrincipalName",
                "userPrincipalName",
                "User Principal Name"),
            new LdapSchemaDefaultAttributeView(
                "UserAttributesPasswordLastSetTimeAttributeNamePasswordLastSet",
                "pwdLastSet",
                "Password Last Set"),
            new LdapSchemaDefaultAttributeView(
                "UserAttributesFirstNameAttributeNameFirstName",
                "givenName",
                "First Name"),
            new LdapSchemaDefaultAttributeView(
                "UserAttributesMiddleNameAttributeNameMiddleName",
                "middleName",
                "Middle Name"),
            new LdapSchemaDefaultAttributeView(
                "UserAttributesLastNameAttributeNameLastName",
                "sn",
                "Last Name"),
            new LdapSchemaDefaultAttributeView(
                "UserAttributesPhoneNumberAttributeNamePhoneNumber",
                "telephoneNumber",
                "Phone Number"),
            new LdapSchemaDefaultAttributeView(
                "UserAttributesCustomAttributeNamesCustomAttribute1",
                null,
                "Custom Attribute 1"),
            new LdapSchemaDefaultAttributeView(
                "UserAttributesCustomAttributeNamesCustomAttribute2",
                null,
                "Custom Attribute 2"),
            new LdapSchemaDefaultAttributeView(
                "UserAttributesCustomAttributeNamesCustomAttribute3",
                null,
                "Custom Attribute 3")
        ]
    };
}
