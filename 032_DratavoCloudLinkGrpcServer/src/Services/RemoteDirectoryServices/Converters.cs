/*
 * Converts directory-service data in both directions between the legacy contract types and the
 * directory model types, as extension methods. Each contract-to-model ToEntity is written by hand:
 * it returns null for a null input, passes scalar fields through, casts enum fields by numeric
 * value and copies collections entry by entry. Each model-to-contract ToContract instead hands the
 * object to AutoMapper's static Mapper, so those calls depend on the matching type maps being
 * configured before use. The PrincipalBase pair picks the user or group converter by runtime type,
 * and LdapConnectionInfo.ToEntity reuses the UserCredential and Schema converters for its nested
 * members.
 */
using System;
using Dratavo.CloudLink.Common;
using AutoMapper;
using Dratavo.DirectoryServices.Model;
using Dratavo.DirectoryServices.Model.Schemas;

namespace Dratavo.CloudLink.GrpcServer.Services.RemoteDirectoryServices
{
    /// <summary>
    /// Provides conversion methods between LDAP provider model classes and their corresponding contract classes.
    /// </summary>
    public static class Converters
    {
        /// <summary>
        /// Converts the <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.LdapConnectionInfo"/> to <see cref="Dratavo.DirectoryServices.Model.LdapConnectionInfo"/>.
        /// </summary>
        /// <param name="contract">The <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.LdapConnectionInfo"/> to convert from.</param>
        /// <returns>The equivalent <see cref="Dratavo.DirectoryServices.Model.LdapConnectionInfo"/> instance.</returns>
        public static Dratavo.DirectoryServices.Model.LdapConnectionInfo ToEntity(this Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.LdapConnectionInfo contract)
        {
            // A null contract yields null rather than throwing, so callers can convert optional
            // connection info directly.
            if (contract == null)
            {
                return null;
            }

            // Enum fields are cast by underlying numeric value, so the contract and model enums
            // must keep matching numbers; a number with no matching model member still casts
            // without error. The nested credential and schema go through their own ToEntity
            // overloads, which turn null into null. The cloud link id, Azure application id and
            // Graph API address are not read from the contract and always get default or null
            // here.
            return new Dratavo.DirectoryServices.Model.LdapConnectionInfo(
                server                       : contract.Server,
                port                         : contract.Port,
                encryptionType               : (EncryptionType)contract.EncryptionType,
                acceptUntrustedCertificate   : contract.AcceptUntrustedCertificate,
                authenticationType           : (AuthenticationType)contract.AuthenticationType,
                userCredential               : contract.UserCredential.ToEntity(),
                rootContainer                : contract.RootContainer,
                providerType                 : (ContextProviderType)contract.ProviderType,
                schema                       : contract.Schema.ToEntity(),
                cloudLinkId                  : default,
                followReferrals              : contract.FollowReferrals,
                followStaticReferrals        : contract.FollowStaticReferrals,
                azureApplicationId           : default,
                azureGraphApiAddress         : null);
        }

        /// <summary>
        /// Converts the <see cref="Dratavo.DirectoryServices.Model.LdapConnectionInfo"/> to <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.LdapConnectionInfo"/>.
        /// </summary>
        /// <param name="entity">The <see cref="Dratavo.DirectoryServices.Model.LdapConnectionInfo"/> to convert from.</param>
        /// <returns>The equivalent <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.LdapConnectionInfo"/> instance.</returns>
        public static Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.LdapConnectionInfo ToContract(this Dratavo.DirectoryServices.Model.LdapConnectionInfo entity)
        {
            // Uses AutoMapper's static Mapper, which needs its configuration initialized
            // beforehand with a map for this type pair. Unlike ToEntity there is no explicit null
            // check, so a null input is left to AutoMapper's handling.
            return Mapper.Map<Dratavo.DirectoryServices.Model.LdapConnectionInfo, Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.LdapConnectionInfo>(entity);
        }

        /// <summary>
        /// Converts the <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.UserCredential"/> to <see cref="Dratavo.DirectoryServices.Model.UserCredential"/>.
        /// </summary>
        /// <param name="contract">The <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.UserCredential"/> to convert from.</param>
        /// <returns>The equivalent <see cref="Dratavo.DirectoryServices.Model.UserCredential"/> instance.</returns>
        public static Dratavo.DirectoryServices.Model.UserCredential ToEntity(this Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.UserCredential contract)
        {
            // A null contract maps to null, which lets LdapConnectionInfo.ToEntity pass a missing
            // credential through as null.
            if (contract == null)
            {
                return null;
            }

            // The name is copied as is; the password goes through TextUtils.FromUnreadableString
            // first, so the model holds that method's result rather than contract.Password itself.
            return new Dratavo.DirectoryServices.Model.UserCredential(
                name     : contract.Name,
                password : TextUtils.FromUnreadableString(contract.Password));
        }

        /// <summary>
        /// Converts the <see cref="Dratavo.DirectoryServices.Model.UserCredential"/> to <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.UserCredential"/>.
        /// </summary>
        /// <param name="entity">The <see cref="Dratavo.DirectoryServices.Model.UserCredential"/> to convert from.</param>
        /// <returns>The equivalent <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.UserCredential"/> instance.</returns>
        public static Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.UserCredential ToContract(this Dratavo.DirectoryServices.Model.UserCredential entity)
        {
            // Relies on the configured AutoMapper map for this pair; this method itself applies no
            // transformation to the password.
            return Mapper.Map<Dratavo.DirectoryServices.Model.UserCredential, Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.UserCredential>(entity);
        }

        /// <summary>
        /// Converts the <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas.Schema"/> to <see cref="Dratavo.DirectoryServices.Model.Schemas.Schema"/>.
        /// </summary>
        /// <param name="contract">The <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas.Schema"/> to convert from.</param>
        /// <returns>The equivalent <see cref="Dratavo.DirectoryServices.Model.Schemas.Schema"/> instance.</returns>
        public static Dratavo.DirectoryServices.Model.Schemas.Schema ToEntity(this Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas.Schema contract)
        {
            // Only the whole schema is null-checked. UserAttributes, GroupAttributes,
            // GeneralAttributes and RootDseAttributes are read without checks, so each must be
            // non-null or a NullReferenceException is thrown.
            if (contract == null)
            {
                return null;
            }

            // Every user attribute-name field is passed to the constructor one for one. A field
            // added to both types has to be added here as well, since nothing in this method maps
            // fields automatically.
            var userAttributes = new UserAttributes(
                idAttributeName                 : contract.UserAttributes.IdAttributeName,
                commonNameAttributeName         : contract.UserAttributes.CommonNameAttributeName,
                accountNameAttributeName        : contract.UserAttributes.AccountNameAttributeName,
                emailAttributeName              : contract.UserAttributes.EmailAttributeName,
                searchPattern                   : contract.UserAttributes.SearchPattern,
                addUserSearchPattern            : contract.UserAttributes.AddUserSearchPattern,
                userPrincipalNameAttributeName  : contract.UserAttributes.UserPrincipalNameAttributeName,
                passwordLastSetTimeAttributeName: contract.UserAttributes.PasswordLastSetTimeAttributeName,
                firstNameAttributeName          : contract.UserAttributes.FirstNameAttributeName,
                middleNameAttributeName         : contract.UserAttributes.MiddleNameAttributeName,
                lastNameAttributeName           : contract.UserAttributes.LastNameAttributeName,
                phoneNumberAttributeName        : contract.UserAttributes.PhoneNumberAttributeName,
                ssoSearchPattern                : contract.UserAttributes.SsoSearchPattern,
                guidAttributeName               : contract.UserAttributes.GuidAttributeName);

            // The custom attribute list is optional in the contract. When it is null, nothing is
            // added and the model keeps the list it was constructed with; when it is present, its
            // entries are appended in order.
            if (contract.UserAttributes.CustomAttributeNames != null)
            {
                userAttributes.CustomAttributeNames.AddRange(contract.UserAttributes.CustomAttributeNames);
            }

            // Group attributes are built the same way but carry no custom attribute names; the
            // member and nested-group attribute names are copied as given.
            var groupAttributes = new GroupAttributes(
                idAttributeName         : contract.GroupAttributes.IdAttributeName,
                commonNameAttributeName : contract.GroupAttributes.CommonNameAttributeName,
                accountNameAttributeName: contract.GroupAttributes.AccountNameAttributeName,
                emailAttributeName      : contract.GroupAttributes.EmailAttributeName,
                searchPattern           : contract.GroupAttributes.SearchPattern,
                memberAttributeName     : contract.GroupAttributes.MemberAttributeName,
                nestedGroupAttributeName: contract.GroupAttributes.NestedGroupAttributeName,
                guidAttributeName       : contract.GroupAttributes.GuidAttributeName);

            // The schema is assembled in constructor order: general, root DSE, user, group.
            // GeneralAttributes and RootDseAttributes are built inline because they need no extra
            // steps.
            return new Dratavo.DirectoryServices.Model.Schemas.Schema(
                new GeneralAttributes(
                    objectClassAttributeName           : contract.GeneralAttributes.ObjectClassAttributeName,
                    objectClassUserAttributeValue      : contract.GeneralAttributes.ObjectClassUserAttributeValue,
                    objectClassGroupAttributeValue     : contract.GeneralAttributes.ObjectClassGroupAttributeValue),
                new RootDseAttributes(contract.RootDseAttributes.DefaultNamingContextAttributeName),
                userAttributes,
                groupAttributes);
        }

        /// <summary>
        /// Converts the <see cref="Dratavo.DirectoryServices.Model.Schemas.Schema"/> to <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas.Schema"/>.
        /// </summary>
        /// <param name="entity">The <see cref="Dratavo.DirectoryServices.Model.Schemas.Schema"/> to convert from.</param>
        /// <returns>The equivalent <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas.Schema"/> instance.</returns>
        public static Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas.Schema ToContract(this Dratavo.DirectoryServices.Model.Schemas.Schema entity)
        {
            // Relies on the AutoMapper map configured for this schema pair.
            return Mapper.Map<Dratavo.DirectoryServices.Model.Schemas.Schema, Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas.Schema>(entity);
        }

        /// <summary>
        /// Converts the <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.UserPrincipal"/> to <see cref="Dratavo.DirectoryServices.Model.UserPrincipal"/>.
        /// </summary>
        /// <param name="contract">The <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.UserPrincipal"/> to convert from.</param>
        /// <returns>The equivalent <see cref="Dratavo.DirectoryServices.Model.UserPrincipal"/> instance.</returns>
        public static Dratavo.DirectoryServices.Model.UserPrincipal ToEntity(this Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.UserPrincipal contract)
        {
            // A null contract maps to null here; the PrincipalBase overload never reaches this
            // path with null because its type tests fail first.
            if (contract == null)
            {
                return null;
            }

            // Normalizes the expiry date to DateTimeKind.Utc. A UTC value is kept, any other
            // non-null value is relabelled as UTC with SpecifyKind, and null stays null.
            // SpecifyKind changes only the Kind and not the clock time, so a Local value of 09:00
            // becomes 09:00 UTC and is not shifted by the machine's offset.
            var passwordExpiryDateUtc = contract.PasswordExpiryDate is { Kind: DateTimeKind.Utc }
                ? contract.PasswordExpiryDate
                : contract.PasswordExpiryDate.HasValue
                    ? DateTime.SpecifyKind((DateTime)contract.PasswordExpiryDate, DateTimeKind.Utc)
                    : null;

            // Constructor fields are copied one for one; the three custom properties are settable
            // and are assigned in the object initializer after construction.
            var userPrincipal = new Dratavo.DirectoryServices.Model.UserPrincipal(
                sid                    : contract.Sid,
                distinguishedName      : contract.DistinguishedName,
                accountName            : contract.AccountName,
                displayName            : contract.DisplayName,
                emailAddress           : contract.EmailAddress,
                userPrincipalName      : contract.UserPrincipalName,
                passwordExpiryDate     : passwordExpiryDateUtc,
                firstName              : contract.FirstName,
                middleName             : contract.MiddleName,
                lastName               : contract.LastName,
                phoneNumber            : contract.PhoneNumber,
                domainName             : contract.DomainName,
                primaryGroupId         : contract.PrimaryGroupId,
                guid                   : contract.Guid)
            {
                CustomProperty1 = contract.CustomProperty1,
                CustomProperty2 = contract.CustomProperty2,
                CustomProperty3 = contract.CustomProperty3,
            };

            // Custom attributes are optional. When they are present, each key and value is added
            // to the model's existing collection rather than replacing it.
            if (contract.CustomAttributes != null)
            {
                foreach (var kvp in contract.CustomAttributes)
                {
                    userPrincipal.CustomAttributes.Add(kvp.Key, kvp.Value);
                }
            }

            // Extra information arrives as one string per key and becomes one string array per key
            // in the model.
            if (contract.ExtraInformation != null)
            {
                foreach (var kvp in contract.ExtraInformation)
                {
                    // Each value is split on the two-character separator "||" with
                    // StringSplitOptions.None, so empty pieces are kept: "a||b" gives ["a", "b"],
                    // "a||||b" gives ["a", "", "b"] and "" gives one empty string. A null value
                    // would throw.
                    userPrincipal.ExtraInformation.Add(kvp.Key, kvp.Value.Split(new[] { "||" }, StringSplitOptions.None));
                }
            }            

            return userPrincipal;
        }

        /// <summary>
        /// Converts the <see cref="Dratavo.DirectoryServices.Model.UserPrincipal"/> to <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.UserPrincipal"/>.
        /// </summary>
        /// <param name="entity">The <see cref="Dratavo.DirectoryServices.Model.UserPrincipal"/> to convert from.</param>
        /// <returns>The equivalent <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.UserPrincipal"/> instance.</returns>
        public static Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.UserPrincipal ToContract(this Dratavo.DirectoryServices.Model.UserPrincipal entity)
        {
            // Relies on the AutoMapper map for this pair. How the ExtraInformation arrays become
            // contract values and how the expiry date's Kind is treated are decided by that map,
            // not here.
            return Mapper.Map<Dratavo.DirectoryServices.Model.UserPrincipal, Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.UserPrincipal>(entity);
        }

        /// <summary>
        /// Converts the <see cref="Dratavo.DirectoryServices.Model.PrincipalAttributeCollection"/> to <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.PrincipalAttributeCollection"/>.
        /// </summary>
        /// <param name="entity">The <see cref="Dratavo.DirectoryServices.Model.PrincipalAttributeCollection"/> to convert from.</param>
        /// <returns>The equivalent <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.PrincipalAttributeCollection"/> instance.</returns>
        public static Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.PrincipalAttributeCollection ToContract(this Dratavo.DirectoryServices.Model.PrincipalAttributeCollection entity)
        {
            // In this class the attribute collection converts only from model to contract, again
            // through the configured AutoMapper map.
            return Mapper.Map<Dratavo.DirectoryServices.Model.PrincipalAttributeCollection, Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.PrincipalAttributeCollection>(entity);
        }

        /// <summary>
        /// Converts the <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.GroupPrincipal"/> to <see cref="Dratavo.DirectoryServices.Model.GroupPrincipal"/>.
        /// </summary>
        /// <param name="contract">The <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.GroupPrincipal"/> to convert from.</param>
        /// <returns>The equivalent <see cref="Dratavo.DirectoryServices.Model.GroupPrincipal"/> instance.</returns>
        public static Dratavo.DirectoryServices.Model.GroupPrincipal ToEntity(this Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.GroupPrincipal contract)
        {
            // A null contract maps to null, mirroring the user converter.
            if (contract == null)
            {
                return null;
            }

            // Only these six identity fields are passed. Unlike the user converter, there is no
            // date normalization or custom property assignment.
            var groupPrincipal = new Dratavo.DirectoryServices.Model.GroupPrincipal(
                sid               : contract.Sid,
                distinguishedName : contract.DistinguishedName,
                accountName       : contract.AccountName,
                displayName       : contract.DisplayName,
                emailAddress      : contract.EmailAddress,
                guid              : contract.Guid);

            // Custom attributes are copied pair by pair, and only when the contract has them.
            if (contract.CustomAttributes != null)
            {
                foreach (var kvp in contract.CustomAttributes)
                {
                    groupPrincipal.CustomAttributes.Add(kvp.Key, kvp.Value);
                }
            }

            if (contract.ExtraInformation != null)
            {
                foreach (var kvp in contract.ExtraInformation)
                {
                    // Uses the same "||" split as the user converter, so both principal kinds turn
                    // extra information into arrays the same way, with empty pieces kept.
                    groupPrincipal.ExtraInformation.Add(kvp.Key, kvp.Value.Split(new[] { "||" }, StringSplitOptions.None));
                }
            }

            return groupPrincipal;
        }

        /// <summary>
        /// Converts the <see cref="Dratavo.DirectoryServices.Model.GroupPrincipal"/> to <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.GroupPrincipal"/>.
        /// </summary>
        /// <param name="entity">The <see cref="Dratavo.DirectoryServices.Model.GroupPrincipal"/> to convert from.</param>
        /// <returns>The equivalent <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.GroupPrincipal"/> instance.</returns>
        public static Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.GroupPrincipal ToContract(this Dratavo.DirectoryServices.Model.GroupPrincipal entity)
        {
            // Relies on the AutoMapper map for the group pair.
            return Mapper.Map<Dratavo.DirectoryServices.Model.GroupPrincipal, Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.GroupPrincipal>(entity);
        }

        /// <summary>
        /// Converts the <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.PrincipalBase"/> to <see cref="Dratavo.DirectoryServices.Model.PrincipalBase"/>.
        /// </summary>
        /// <param name="contract">The <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.PrincipalBase"/> to convert from.</param>
        /// <returns>The equivalent <see cref="Dratavo.DirectoryServices.Model.PrincipalBase"/> instance.</returns>
        public static Dratavo.DirectoryServices.Model.PrincipalBase ToEntity(this Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.PrincipalBase contract)
        {
            // Dispatches on runtime type, testing user before group. A null contract matches
            // neither pattern and reaches the throw, so this overload throws for null where the
            // typed overloads return null.
            if (contract is Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.UserPrincipal userPrincipal)
            {
                // Calls the UserPrincipal overload, which also normalizes the password expiry date
                // to UTC.
                return userPrincipal.ToEntity();
            }

            if (contract is Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.GroupPrincipal groupPrincipal)
            {
                return groupPrincipal.ToEntity();
            }

            // Any other PrincipalBase subtype is rejected with ArgumentException rather than
            // converted partially.
            throw new ArgumentException("Unrecognized principal type. Must be either user or group principal.");
        }

        /// <summary>
        /// Converts the <see cref="Dratavo.DirectoryServices.Model.PrincipalBase"/> to <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.PrincipalBase"/>.
        /// </summary>
        /// <param name="entity">The <see cref="Dratavo.DirectoryServices.Model.PrincipalBase"/> to convert from.</param>
        /// <returns>The equivalent <see cref="Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.PrincipalBase"/> instance.</returns>
        public static Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.PrincipalBase ToContract(this Dratavo.DirectoryServices.Model.PrincipalBase entity)
        {
            // Same dispatch for the reverse direction: the typed ToContract overloads are chosen
            // here so that each reaches its own AutoMapper map rather than a base-type map.
            if (entity is Dratavo.DirectoryServices.Model.UserPrincipal userPrincipal)
            {
                return userPrincipal.ToContract();
            }

            if (entity is Dratavo.DirectoryServices.Model.GroupPrincipal groupPrincipal)
            {
                return groupPrincipal.ToContract();
            }

            // Null and unknown subtypes both end here with ArgumentException.
            throw new ArgumentException("Unrecognized principal type. Must be either user or group principal.");
        }
    }
}
