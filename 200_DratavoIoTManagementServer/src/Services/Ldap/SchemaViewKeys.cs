/*
 * Holds the string keys that link LDAP configuration attributes to the general, group, root DSE
 * and user slots of a schema. SchemaObjectBuilder indexes the lookups returned by LdapMapper.Map
 * with every one of these keys to fill both schema shapes. Each value equals its constant's name.
 */
namespace Dratavo.IoT.ManagementServer.Services.Ldap
{
    public class SchemaViewKeys
    {
        /// <summary>
        /// The three general keys supply the object class attribute name and the values that mark
        /// user entries and group entries.
        /// </summary>
        public const string GeneralAttributesObjectClassAttributeNameObjectClass = "GeneralAttributesObjectClassAttributeNameObjectClass";
        public const string GeneralAttributesObjectClassGroupAttributeValueObjectClassGroupAttribute = "GeneralAttributesObjectClassGroupAttributeValueObjectClassGroupAttribute";
        public const string GeneralAttributesObjectClassUserAttributeValueObjectClassUserAttribute = "GeneralAttributesObjectClassUserAttributeValueObjectClassUserAttribute";

        /// <summary>
        /// There are eight group keys in all; each is read from the group lookup and passed to the
        /// group constructor or contract.
        /// </summary>
        public const string GroupAttributesIdAttributeNameIdentifier = "GroupAttributesIdAttributeNameIdentifier";
        /// <summary>
        /// The Id and Guid keys both end in Identifier and differ only in their Id or Guid part, so
        /// take care not to swap them.
        /// </summary>
        public const string GroupAttributesGuidAttributeNameIdentifier = "GroupAttributesGuidAttributeNameIdentifier";
        public const string GroupAttributesCommonNameAttributeNameCommonName = "GroupAttributesCommonNameAttributeNameCommonName";
        public const string GroupAttributesAccountNameAttributeNameAccountName = "GroupAttributesAccountNameAttributeNameAccountName";
        public const string GroupAttributesEmailAttributeNameEmail = "GroupAttributesEmailAttributeNameEmail";
        public const string GroupAttributesSearchPatternAuthenticationSearchPattern = "GroupAttributesSearchPatternAuthenticationSearchPattern";
        public const string GroupAttributesMemberAttributeNameMember = "GroupAttributesMemberAttributeNameMember";
        public const string GroupAttributesNestedGroupAttributeNameNestedGroup = "GroupAttributesNestedGroupAttributeNameNestedGroup";

        /// <summary>
        /// Despite its prefix, this key is read from the general lookup, not from a root DSE
        /// lookup.
        /// </summary>
        public const string RootDseAttributesDefaultNamingContextAttributeNameDefaultNamingContext = "RootDseAttributesDefaultNamingContextAttributeNameDefaultNamingContext";

        /// <summary>
        /// There are fourteen single user keys plus three custom slots, all read from the user
        /// lookup.
        /// </summary>
        public const string UserAttributesIdAttributeNameIdentifier = "UserAttributesIdAttributeNameIdentifier";
        public const string UserAttributesGuidAttributeNameIdentifier = "UserAttributesGuidAttributeNameIdentifier";
        public const string UserAttributesCommonNameAttributeNameCommonName = "UserAttributesCommonNameAttributeNameCommonName";
        public const string UserAttributesAccountNameAttributeNameAccountName = "UserAttributesAccountNameAttributeNameAccountName";
        public const string UserAttributesEmailAttributeNameEmail = "UserAttributesEmailAttributeNameEmail";
        /// <summary>
        /// The authentication, add-user and SSO keys fill the SearchPattern, AddUserSearchPattern
        /// and SsoSearchPattern slots.
        /// </summary>
        public const string UserAttributesSearchPatternAuthenticationSearchPattern = "UserAttributesSearchPatternAuthenticationSearchPattern";
        public const string UserAttributesAddUserSearchPatternAddUserSearchPattern = "UserAttributesAddUserSearchPatternAddUserSearchPattern";
        public const string UserAttributesSsoSearchPatternSSOUserSearchPattern = "UserAttributesSsoSearchPatternSSOUserSearchPattern";
        public const string UserAttributesUserPrincipalNameAttributeNameUserPrincipalName = "UserAttributesUserPrincipalNameAttributeNameUserPrincipalName";
        public const string UserAttributesPasswordLastSetTimeAttributeNamePasswordLastSet = "UserAttributesPasswordLastSetTimeAttributeNamePasswordLastSet";
        public const string UserAttributesFirstNameAttributeNameFirstName = "UserAttributesFirstNameAttributeNameFirstName";
        public const string UserAttributesMiddleNameAttributeNameMiddleName = "UserAttributesMiddleNameAttributeNameMiddleName";
        public const string UserAttributesLastNameAttributeNameLastName = "UserAttributesLastNameAttributeNameLastName";
        public const string UserAttributesPhoneNumberAttributeNamePhoneNumber = "UserAttributesPhoneNumberAttributeNamePhoneNumber";
        /// <summary>
        /// Custom slots 1 to 3 are optional. A blank value is dropped, so the resulting list can
        /// hold zero to three names.
        /// </summary>
        public const string UserAttributesCustomAttributeNamesCustomAttribute1 = "UserAttributesCustomAttributeNamesCustomAttribute1";
        public const string UserAttributesCustomAttributeNamesCustomAttribute2 = "UserAttributesCustomAttributeNamesCustomAttribute2";
        public const string UserAttributesCustomAttributeNamesCustomAttribute3 = "UserAttributesCustomAttributeNamesCustomAttribute3";
    }
}
