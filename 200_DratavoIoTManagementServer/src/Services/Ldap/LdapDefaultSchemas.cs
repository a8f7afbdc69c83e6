using Dratavo.IoT.ManagementServer.WebEntities.Directories;
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Services.Ldap
{
    /// <summary>
    /// Contains default values of LDAP schemas.
    /// </summary>
    public class LdapDefaultSchemas
    {
        /// <summary>
        /// Fills default view of active directory LDAP schema.
        /// </summary>
        public static readonly LdapSchemaDefaultView ActiveDirectory = new LdapSchemaDefaultView
        {
            GeneralAttributes = new List<LdapSchemaDefaultAttributeView>
            {
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.GeneralAttributesObjectClassAttributeNameObjectClass), "objectClass",
                "Object Class"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.GeneralAttributesObjectClassGroupAttributeValueObjectClassGroupAttribute), "group",
                "Object Class Group Attribute"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.GeneralAttributesObjectClassUserAttributeValueObjectClassUserAttribute), "user",
                "Object Class User Attribute"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.RootDseAttributesDefaultNamingContextAttributeNameDefaultNamingContext),
                "defaultNamingContext", "Default Naming Context")
            },
            GroupAttributes = new List<LdapSchemaDefaultAttributeView>
            {
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.GroupAttributesIdAttributeNameIdentifier), "objectSid",
                "Identifier 1"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.GroupAttributesGuidAttributeNameIdentifier), "objectGuid",
                "Identifier 2"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.GroupAttributesCommonNameAttributeNameCommonName), "cn",
                "Common Name"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.GroupAttributesAccountNameAttributeNameAccountName), "sAMAccountName",
                "Account Name"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.GroupAttributesEmailAttributeNameEmail), "mail",
                "Email"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.GroupAttributesSearchPatternAuthenticationSearchPattern),
                "(&(objectClass=group)(groupType:1.2.840.113556.1.4.803:=-2147483648)(|(sAMAccountName={0}*)(cn={0}*)))",
                "Authentication Search Pattern"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.GroupAttributesMemberAttributeNameMember),
                "member", "Member"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.GroupAttributesNestedGroupAttributeNameNestedGroup), "member",
                "Nested Group")
            },
            UserAttributes = new List<LdapSchemaDefaultAttributeView>
            {
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.UserAttributesIdAttributeNameIdentifier), "objectSid",
                "Identifier 1"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.UserAttributesGuidAttributeNameIdentifier), "objectGuid",
                "Identifier 2"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.UserAttributesCommonNameAttributeNameCommonName), "cn",
                "Common Name"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.UserAttributesAccountNameAttributeNameAccountName), "sAMAccountName",
                "Account Name"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.UserAttributesEmailAttributeNameEmail), "mail",
                "Email"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.UserAttributesSearchPatternAuthenticationSearchPattern),
                "(&(objectClass=user)(|(sAMAccountName={0})(userPrincipalName={0})))",
                "Authentication Search Pattern"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.UserAttributesAddUserSearchPatternAddUserSearchPattern),
                "(&(objectClass=user)(|(sAMAccountName={0}*)(cn={0}*)(userPrincipalName={0}*)))",
                "Add User Search Pattern"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.UserAttributesSsoSearchPatternSSOUserSearchPattern),
                "(&(objectClass=user)(objectCategory=person)(!(userAccountControl:1.2.840.113556.1.4.803:=2))(mail={0}))",
                "SSO User Search Pattern"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.UserAttributesUserPrincipalNameAttributeNameUserPrincipalName),
                "userPrincipalName", "User Principal Name"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.UserAttributesPasswordLastSetTimeAttributeNamePasswordLastSet), "pwdLastSet",
                "Password Last Set"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.UserAttributesFirstNameAttributeNameFirstName), "givenName",
                "First Name"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.UserAttributesMiddleNameAttributeNameMiddleName), "middleName",
                "Middle Name"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.UserAttributesLastNameAttributeNameLastName), "sn",
                "Last Name"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.UserAttributesPhoneNumberAttributeNamePhoneNumber), "telephoneNumber",
                "Phone Number"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.UserAttributesCustomAttributeNamesCustomAttribute1),
                null, "Custom Attribute 1"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.UserAttributesCustomAttributeNamesCustomAttribute2),
                null, "Custom Attribute 2"),
                new LdapSchemaDefaultAttributeView(nameof(LdapSchemaViewResources.UserAttributesCustomAttributeNamesCustomAttribute3),
                null, "Custom Attribute 3")
            }
        };
    }
}
