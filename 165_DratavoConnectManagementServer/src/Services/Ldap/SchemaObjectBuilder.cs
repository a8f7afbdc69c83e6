/*
 * Turns a flat list of LDAP configuration attributes into a directory schema, in two output
 * shapes: the internal Schema and the CloudLink legacy contract schema. Both methods first map the
 * list through LdapMapper into a view with general, user and group lookups. They read values by
 * the constants in SchemaViewKeys and assemble the same four parts: general attributes, root DSE
 * attributes, user attributes and group attributes. Each method reads the same keys, so a key
 * added to the schema must be read in both places to keep the two outputs matching.
 */
using Dratavo.Connect.Directories.Schema;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.Connect.ManagementServer.WebEntities.Directories;

namespace Dratavo.Connect.ManagementServer.Services.Ldap;

/// <summary>
/// Provides functionality to build schema objects from configurations attributes.
/// </summary>
public class SchemaObjectBuilder
{
    /// <summary>
    /// Build the schema from the configuration attributes.
    /// </summary>
    /// <param name="attributes">Schemas attributes list provided.</param>
    /// <returns>A schema of authentication.</returns>
    public static Schema Build(List<LdapConfigurationAttribute> attributes)
    {
        // Every value below comes from this mapped view, so any key the mapper does not fill
        // affects both output schemas alike.
        var view = LdapMapper.Map(attributes);

        var generalAttributes = view.GeneralAttributes;

        // Arguments are positional: object class attribute name, then the user class value, then
        // the group class value; swapping two keys would still compile but mix up the filters
        // built from them.
        var generalAttributesModel = new GeneralAttributes(generalAttributes[SchemaViewKeys.GeneralAttributesObjectClassAttributeNameObjectClass], generalAttributes[SchemaViewKeys.GeneralAttributesObjectClassUserAttributeValueObjectClassUserAttribute], generalAttributes[SchemaViewKeys.GeneralAttributesObjectClassGroupAttributeValueObjectClassGroupAttribute]);
        // The default naming context key is read from the general attributes lookup, not from a
        // separate root DSE section of the view.
        var rootDseAttributesModel = new RootDseAttributes(generalAttributes[SchemaViewKeys.RootDseAttributesDefaultNamingContextAttributeNameDefaultNamingContext]);

        var userAttributes = view.UserAttributes;
        // Three fixed custom slots are collected and empty or null ones are dropped, so slots 1
        // and 3 set with slot 2 blank give a two-item list in slot order.
        var customAttributesLists = new List<string> { userAttributes[SchemaViewKeys.UserAttributesCustomAttributeNamesCustomAttribute1], userAttributes[SchemaViewKeys.UserAttributesCustomAttributeNamesCustomAttribute2], userAttributes[SchemaViewKeys.UserAttributesCustomAttributeNamesCustomAttribute3] }
            .Where(x => !string.IsNullOrEmpty(x))
            .ToList();

        // Fifteen positional arguments must follow the UserAttributes constructor order exactly;
        // the GUID attribute is fourteenth and the filtered custom list is last.
        var userAttributesModel = new UserAttributes(
            userAttributes[SchemaViewKeys.UserAttributesIdAttributeNameIdentifier],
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
            customAttributesLists);

        var groupAttributes = view.GroupAttributes;
        // Eight positional arguments follow the GroupAttributes constructor order; the id
        // attribute here is the one LdapSearchGetGroupUsers matches a group against.
        var groupAttributesModel = new GroupAttributes(
            groupAttributes[SchemaViewKeys.GroupAttributesIdAttributeNameIdentifier],
            groupAttributes[SchemaViewKeys.GroupAttributesCommonNameAttributeNameCommonName],
            groupAttributes[SchemaViewKeys.GroupAttributesAccountNameAttributeNameAccountName],
            groupAttributes[SchemaViewKeys.GroupAttributesEmailAttributeNameEmail],
            groupAttributes[SchemaViewKeys.GroupAttributesSearchPatternAuthenticationSearchPattern],
            groupAttributes[SchemaViewKeys.GroupAttributesMemberAttributeNameMember],
            groupAttributes[SchemaViewKeys.GroupAttributesNestedGroupAttributeNameNestedGroup],
            groupAttributes[SchemaViewKeys.GroupAttributesGuidAttributeNameIdentifier]);

        // The four parts are combined in the order general, root DSE, user, group.
        return new Schema(generalAttributesModel, rootDseAttributesModel, userAttributesModel, groupAttributesModel);
    }

    /// <summary>
    /// Build the CloudLink DTO schema from the configuration attributes.
    /// </summary>
    /// <param name="attributes">Schemas attributes list provided.</param>
    /// <returns>A CloudLink schema of authentication.</returns>
    public static Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas.Schema BuildCloudLinkDto(List<LdapConfigurationAttribute> attributes)
    {
        // Maps the list again rather than sharing a view with Build, so each method can be called
        // on its own.
        var view = LdapMapper.Map(attributes);

        var generalAttributes = view.GeneralAttributes;

        // The same three general keys as Build, assigned to properties named after their roles.
        var generalAttributesModel = new Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas.GeneralAttributes
        {
            ObjectClassAttributeName = generalAttributes[SchemaViewKeys.GeneralAttributesObjectClassAttributeNameObjectClass],
            ObjectClassUserAttributeValue = generalAttributes[SchemaViewKeys.GeneralAttributesObjectClassUserAttributeValueObjectClassUserAttribute],
            ObjectClassGroupAttributeValue = generalAttributes[SchemaViewKeys.GeneralAttributesObjectClassGroupAttributeValueObjectClassGroupAttribute]
        };

        // As in Build, the naming context value comes from the general attributes lookup.
        var rootDseAttributesModel = new Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas.RootDseAttributes
        {
            DefaultNamingContextAttributeName = generalAttributes[SchemaViewKeys.RootDseAttributesDefaultNamingContextAttributeNameDefaultNamingContext]
        };

        var userAttributes = view.UserAttributes;
        // Applies the same filtering as Build, so both schemas carry identical custom attribute
        // lists for the same input.
        var customAttributesLists = new List<string> { userAttributes[SchemaViewKeys.UserAttributesCustomAttributeNamesCustomAttribute1], userAttributes[SchemaViewKeys.UserAttributesCustomAttributeNamesCustomAttribute2], userAttributes[SchemaViewKeys.UserAttributesCustomAttributeNamesCustomAttribute3] }
            .Where(x => !string.IsNullOrEmpty(x))
            .ToList();

        // Fills all fifteen user values that Build passes positionally; a property left out here
        // would keep the contract type's default instead of the configured value.
        var userAttributesModel = new Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas.UserAttributes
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
            CustomAttributeNames = customAttributesLists
        };

        var groupAttributes = view.GroupAttributes;
        // Fills the same eight group values that Build uses.
        var groupAttributesModel = new Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas.GroupAttributes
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

        // Returns a new contract object holding the four parts; no state is kept between calls.
        return new Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas.Schema
        {
            GeneralAttributes = generalAttributesModel,
            RootDseAttributes = rootDseAttributesModel,
            UserAttributes = userAttributesModel,
            GroupAttributes = groupAttributesModel
        };
    }
}
