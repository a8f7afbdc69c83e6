/*
 * Turns a flat list of LDAP configuration attributes into a directory schema in two shapes: the
 * server's own Directories.Schema.Schema and the CloudLink contract Schema. Both methods pass the
 * list through LdapMapper.Map, whose general, user and group lookups are indexed with
 * SchemaViewKeys constants. Each configured attribute name is then copied into the matching
 * section. Both methods read the same keys and drop blank custom user attributes in the same way,
 * so any key change must be made in both.
 */
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas;
using Dratavo.IoT.Directories.Schema;
using Dratavo.IoT.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.IoT.ManagementServer.Services.Ldap.Mapper;
using Dratavo.IoT.ManagementServer.WebEntities.Directories;
using System.Collections.Generic;
using System.Linq;
using GeneralAttributes = Dratavo.IoT.Directories.Schema.GeneralAttributes;
using GroupAttributes = Dratavo.IoT.Directories.Schema.GroupAttributes;
using RootDseAttributes = Dratavo.IoT.Directories.Schema.RootDseAttributes;
using UserAttributes = Dratavo.IoT.Directories.Schema.UserAttributes;

namespace Dratavo.IoT.ManagementServer.Services.Ldap
{
    /// <summary>
    /// Stateless: both members are static, and each call maps the given list afresh.
    /// </summary>
    public class SchemaObjectBuilder
    {
        /// <summary>
        /// The server-side schema is built with positional constructors, so the argument order
        /// below must match each constructor's parameter order. Two adjacent strings that are
        /// swapped still compile but put names in the wrong slots.
        /// </summary>
        public static Directories.Schema.Schema Build(List<LdapConfigurationAttribute> attributes)
        {
            var schemaView = LdapMapper.Map(attributes);

            var generalAttributes = schemaView.GeneralAttributes;

            // The general section supplies the object class attribute name and the user and group
            // class values, which search filters such as (&(objectClass=group)(cn=Admins)) are
            // built from.
            var generalAttributesEntry = new GeneralAttributes(generalAttributes[SchemaViewKeys.GeneralAttributesObjectClassAttributeNameObjectClass],
                generalAttributes[SchemaViewKeys.GeneralAttributesObjectClassUserAttributeValueObjectClassUserAttribute],
                generalAttributes[SchemaViewKeys.GeneralAttributesObjectClassGroupAttributeValueObjectClassGroupAttribute]);

            // The default naming context name is read from the general section, not from a
            // separate root DSE section.
            var rootDseAttributes = new RootDseAttributes(generalAttributes[SchemaViewKeys.RootDseAttributesDefaultNamingContextAttributeNameDefaultNamingContext]);

            var userAttributes = schemaView.UserAttributes;

            // Only non-empty custom names are kept, in slot order. If slots 1 and 3 are set and
            // slot 2 is blank, the list holds two names, and the name from slot 3 moves to index
            // 1.
            var customUserAttributes = new List<string>
            {
                userAttributes[SchemaViewKeys.UserAttributesCustomAttributeNamesCustomAttribute1],
                userAttributes[SchemaViewKeys.UserAttributesCustomAttributeNamesCustomAttribute2],
                userAttributes[SchemaViewKeys.UserAttributesCustomAttributeNamesCustomAttribute3]
            }.Where(x => !string.IsNullOrEmpty(x)).ToList();
            // Fourteen strings come before the custom list. The id key and the guid key both end
            // in Identifier, so check the full key name when reordering.
            var userAttributesEntry = new UserAttributes(userAttributes[SchemaViewKeys.UserAttributesIdAttributeNameIdentifier],
                userAttributes[SchemaViewKeys.UserAttributesCommonNameAttributeNameCommonName],
                userAttributes[SchemaViewKeys.UserAttributesAccountNameAttributeNameAccountName],
                userAttributes[SchemaViewKeys.UserAttributesEmailAttributeNameEmail],
                userAttributes[SchemaViewKeys.UserAttributesSearchPatternAuthenticationSearchPattern],
                userAttributes[SchemaViewKeys.UserAttributesAddUserSearchPatternAddUserSearchPattern],
                userAttributes[SchemaViewKeys.UserAttributesUserPrincipalNameAttributeNameUserPrincipalName],
                userAttributes[SchemaViewKeys.UserAttributesPasswordLastSetTimeAttributeNamePasswordLastSet],
                userAttributes[SchemaViewKeys.UserAttributesFirstNameAttributeNameFirstName],
                userAttributes[SchemaViewKeys.UserAttributesMiddleNameAttributeNameMiddleName],
                userAttributes[SchemaViewKeys.UserAttributesLastNameAttributeNameLastName],
                userAttributes[SchemaViewKeys.UserAttributesPhoneNumberAttributeNamePhoneNumber],
                userAttributes[SchemaViewKeys.UserAttributesSsoSearchPatternSSOUserSearchPattern],
                userAttributes[SchemaViewKeys.UserAttributesGuidAttributeNameIdentifier],
                customUserAttributes);

            var groupAttributes = schemaView.GroupAttributes;

            // These are eight group attribute names in the constructor's positional order; the
            // group section has no custom attributes.
            var groupAttributesEntry = new GroupAttributes(groupAttributes[SchemaViewKeys.GroupAttributesIdAttributeNameIdentifier],
                groupAttributes[SchemaViewKeys.GroupAttributesCommonNameAttributeNameCommonName],
                groupAttributes[SchemaViewKeys.GroupAttributesAccountNameAttributeNameAccountName],
                groupAttributes[SchemaViewKeys.GroupAttributesEmailAttributeNameEmail],
                groupAttributes[SchemaViewKeys.GroupAttributesSearchPatternAuthenticationSearchPattern],
                groupAttributes[SchemaViewKeys.GroupAttributesMemberAttributeNameMember],
                groupAttributes[SchemaViewKeys.GroupAttributesNestedGroupAttributeNameNestedGroup],
                groupAttributes[SchemaViewKeys.GroupAttributesGuidAttributeNameIdentifier]);

            // The sections are passed in this order: general, root DSE, user, group.
            return new Directories.Schema.Schema(generalAttributesEntry, rootDseAttributes, userAttributesEntry, groupAttributesEntry);
        }

        /// <summary>
        /// Performs the same mapping as Build, but fills the CloudLink contract types through
        /// property initializers. Order does not matter here, and a property left unassigned keeps
        /// its default.
        /// </summary>
        public static Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas.Schema BuildCloudLinkDto(List<LdapConfigurationAttribute> attributes)
        {
            // Maps the list again instead of sharing a result with Build, so each method stands
            // alone.
            var schemaView = LdapMapper.Map(attributes);

            var generalAttributes = schemaView.GeneralAttributes;

            // Sets the same three general values as Build, by property name.
            var generalAttributesEntry = new Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas.GeneralAttributes
            {
                ObjectClassAttributeName = generalAttributes[SchemaViewKeys.GeneralAttributesObjectClassAttributeNameObjectClass],
                ObjectClassUserAttributeValue = generalAttributes[SchemaViewKeys.GeneralAttributesObjectClassUserAttributeValueObjectClassUserAttribute],
                ObjectClassGroupAttributeValue = generalAttributes[SchemaViewKeys.GeneralAttributesObjectClassGroupAttributeValueObjectClassGroupAttribute]
            };

            // As in Build, the naming context name comes from the general section.
            var rootDseAttributes = new Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas.RootDseAttributes
            {
                DefaultNamingContextAttributeName = generalAttributes[SchemaViewKeys.RootDseAttributesDefaultNamingContextAttributeNameDefaultNamingContext]
            };

            var userAttributes = schemaView.UserAttributes;

            // Applies the same blank filtering as Build, so CustomAttributeNames holds between
            // zero and three entries.
            var customUserAttributes = new List<string>
            {
                userAttributes[SchemaViewKeys.UserAttributesCustomAttributeNamesCustomAttribute1],
                userAttributes[SchemaViewKeys.UserAttributesCustomAttributeNamesCustomAttribute2],
                userAttributes[SchemaViewKeys.UserAttributesCustomAttributeNamesCustomAttribute3]
            }.Where(x => !string.IsNullOrEmpty(x)).ToList();
            // Each property takes the key with the matching name. GuidAttributeName reads the
            // UserAttributesGuidAttributeNameIdentifier key, not the id key.
            var userAttributesEntry = new Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas.UserAttributes
            {
                IdAttributeName = userAttributes[SchemaViewKeys.UserAttributesIdAttributeNameIdentifier],
                CommonNameAttributeName = userAttributes[SchemaViewKeys.UserAttributesCommonNameAttributeNameCommonName],
                AccountNameAttributeName = userAttributes[SchemaViewKeys.UserAttributesAccountNameAttributeNameAccountName],
                EmailAttributeName = userAttributes[SchemaViewKeys.UserAttributesEmailAttributeNameEmail],
                SearchPattern = userAttributes[SchemaViewKeys.UserAttributesSearchPatternAuthenticationSearchPattern],
                AddUserSearchPattern = userAttributes[SchemaViewKeys.UserAttributesAddUserSearchPatternAddUserSearchPattern],
                UserPrincipalNameAttributeName = userAttributes[SchemaViewKeys.UserAttributesUserPrincipalNameAttributeNameUserPrincipalName],
                PasswordLastSetTimeAttributeName = userAttributes[SchemaViewKeys.UserAttributesPasswordLastSetTimeAttributeNamePasswordLastSet],
                FirstNameAttributeName = userAttributes[SchemaViewKeys.UserAttributesFirstNameAttributeNameFirstName],
                MiddleNameAttributeName = userAttributes[SchemaViewKeys.UserAttributesMiddleNameAttributeNameMiddleName],
                LastNameAttributeName = userAttributes[SchemaViewKeys.UserAttributesLastNameAttributeNameLastName],
                PhoneNumberAttributeName = userAttributes[SchemaViewKeys.UserAttributesPhoneNumberAttributeNamePhoneNumber],
                SsoSearchPattern = userAttributes[SchemaViewKeys.UserAttributesSsoSearchPatternSSOUserSearchPattern],
                GuidAttributeName = userAttributes[SchemaViewKeys.UserAttributesGuidAttributeNameIdentifier],
                CustomAttributeNames = customUserAttributes
            };

            var groupAttributes = schemaView.GroupAttributes;

            // The group properties mirror the eight arguments of the group constructor in Build.
            var groupAttributesEntry = new Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas.GroupAttributes
            {
                IdAttributeName = groupAttributes[SchemaViewKeys.GroupAttributesIdAttributeNameIdentifier],
                CommonNameAttributeName = groupAttributes[SchemaViewKeys.GroupAttributesCommonNameAttributeNameCommonName],
                AccountNameAttributeName = groupAttributes[SchemaViewKeys.GroupAttributesAccountNameAttributeNameAccountName],
                EmailAttributeName = groupAttributes[SchemaViewKeys.GroupAttributesEmailAttributeNameEmail],
                SearchPattern = groupAttributes[SchemaViewKeys.GroupAttributesSearchPatternAuthenticationSearchPattern],
                MemberAttributeName = groupAttributes[SchemaViewKeys.GroupAttributesMemberAttributeNameMember],
                NestedGroupAttributeName = groupAttributes[SchemaViewKeys.GroupAttributesNestedGroupAttributeNameNestedGroup],
                GuidAttributeName = groupAttributes[SchemaViewKeys.GroupAttributesGuidAttributeNameIdentifier]
            };

            // Unlike Build, the sections are assigned by name into a new contract Schema.
            return new Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas.Schema
            {
                GeneralAttributes = generalAttributesEntry,
                RootDseAttributes = rootDseAttributes,
                UserAttributes = userAttributesEntry,
                GroupAttributes = groupAttributesEntry
            };
        }
    }
} 
