/*
 * Translates directory-service objects in both directions between the legacy contract types used
 * by the gRPC server and the model entities. Each ToEntity builds its entity by hand through
 * constructors. Each ToContract instead delegates to AutoMapper's static Mapper, so those calls
 * depend on maps for the exact type pairs being configured before they run. Conversions nest:
 * connection info converts its credential and schema through this same class. The PrincipalBase
 * overloads dispatch to the user or group overload by runtime type. The methods are stateless
 * extension methods.
 */
using System;
using System.Collections.Generic;

using AutoMapper;

using Dratavo.CloudLink.Common;
using Dratavo.DirectoryServices.Model;
using Dratavo.DirectoryServices.Model.Schemas;

using GeneralAttributesContract = Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas.GeneralAttributes;
using GroupAttributesContract = Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas.GroupAttributes;
using GroupPrincipalContract = Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.GroupPrincipal;
using LdapConnectionInfoContract = Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.LdapConnectionInfo;
using PrincipalAttributeCollectionContract = Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.PrincipalAttributeCollection;
using PrincipalBaseContract = Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.PrincipalBase;
using RootDseAttributesContract = Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas.RootDseAttributes;
using SchemaContract = Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas.Schema;
using UserAttributesContract = Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas.UserAttributes;
using UserCredentialContract = Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.UserCredential;
using UserPrincipalContract = Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.UserPrincipal;

namespace Dratavo.CloudLink.GrpcServer.Services.DirectoryServices
{
    /// <summary>
    /// Contains helper methods to aid conversion between directory service contracts and its backing entities.
    /// </summary>
    public static class Converters
    {
        /// <summary>
        /// Converts a contract to its underlying entity.
        /// </summary>
        /// <returns>An instance of <see cref="LdapConnectionInfo"/>.</returns>
        public static LdapConnectionInfo ToEntity(this LdapConnectionInfoContract contract)
        {
            // A null contract yields a null entity rather than an exception. The nested credential
            // and schema conversions follow the same rule, so a connection info without them still
            // converts.
            if (contract is null)
            {
                return null;
            }

            // EncryptionType, AuthenticationType and ProviderType are cast by numeric value, so
            // contract and entity enums must keep matching underlying numbers. A number with no
            // defined member is passed through without validation, since an enum cast does not
            // check it. The three null arguments take no value from the contract.
            return new LdapConnectionInfo(contract.Server, contract.Port, (EncryptionType)contract.EncryptionType, contract.AcceptUntrustedCertificate, (AuthenticationType)contract.AuthenticationType, contract.UserCredential.ToEntity(), contract.RootContainer, (ContextProviderType)contract.ProviderType, contract.Schema.ToEntity(), null, contract.FollowReferrals, contract.FollowStaticReferrals, null, null);
        }

        /// <summary>
        /// Converts an instance of an entity to its corresponding contract.
        /// </summary>
        public static LdapConnectionInfoContract ToContract(this LdapConnectionInfo entity)
        {
            // There is no explicit null check here, so the result for a null entity is left to the
            // AutoMapper configuration rather than following the ToEntity rule.
            return Mapper.Map<LdapConnectionInfo, LdapConnectionInfoContract>(entity);
        }

        /// <summary>
        /// Converts a contract to its underlying entity.
        /// </summary>
        /// <returns>An instance of <see cref="UserCredential"/>.</returns>
        public static UserCredential ToEntity(this UserCredentialContract contract)
        {
            if (contract is null)
            {
                return null;
            }

            // The password goes through TextUtils.FromUnreadableString before it reaches the
            // entity, while the name is copied unchanged.
            return new UserCredential(contract.Name, TextUtils.FromUnreadableString(contract.Password));
        }

        /// <summary>
        /// Converts an instance of an entity to its corresponding contract.
        /// </summary>
        public static UserCredentialContract ToContract(this UserCredential entity)
        {
            return Mapper.Map<UserCredential, UserCredentialContract>(entity);
        }

        /// <summary>
        /// Converts a contract to its underlying entity.
        /// </summary>
        /// <returns>An instance of <see cref="Schema"/>.</returns>
        public static Schema ToEntity(this SchemaContract contract)
        {
            // Only the top-level contract is null-checked. UserAttributes, GroupAttributes,
            // GeneralAttributes and RootDseAttributes are dereferenced directly, so any of them
            // being null throws a NullReferenceException.
            if (contract is null)
            {
                return null;
            }

            // Only the last two search values are normalized, so a null or empty value reaches the
            // entity as string.Empty; for example, a null UserPrincipalNameSearchNode becomes an
            // empty string. Every other argument is copied as is, nulls included.
            var userAttributes = new UserAttributes(contract.UserAttributes.IdAttributeName, contract.UserAttributes.CommonNameAttributeName, contract.UserAttributes.AccountNameAttributeName, contract.UserAttributes.EmailAttributeName, contract.UserAttributes.SearchPattern, contract.UserAttributes.AddUserSearchPattern, contract.UserAttributes.UserPrincipalNameAttributeName, contract.UserAttributes.PasswordLastSetTimeAttributeName, contract.UserAttributes.FirstNameAttributeName, contract.UserAttributes.MiddleNameAttributeName, contract.UserAttributes.LastNameAttributeName, contract.UserAttributes.PhoneNumberAttributeName, contract.UserAttributes.SsoSearchPattern, contract.UserAttributes.GuidAttributeName, string.IsNullOrEmpty(contract.UserAttributes.UserPrincipalNameSearchNode) ? string.Empty : contract.UserAttributes.UserPrincipalNameSearchNode, string.IsNullOrEmpty(contract.UserAttributes.LdapBatchQueryUsersSearchPattern) ? string.Empty : contract.UserAttributes.LdapBatchQueryUsersSearchPattern);

            // Custom attribute names are optional in the contract. When present they are appended
            // to the entity's list; when null, that list stays as the constructor left it.
            if (contract.UserAttributes.CustomAttributeNames is not null)
            {
                userAttributes.CustomAttributeNames.AddRange(contract.UserAttributes.CustomAttributeNames);
            }

            // Same rule as for user attributes: the two trailing search values turn null into
            // string.Empty, and everything else is copied unchanged.
            var groupAttributes = new GroupAttributes(contract.GroupAttributes.IdAttributeName, contract.GroupAttributes.CommonNameAttributeName, contract.GroupAttributes.AccountNameAttributeName, contract.GroupAttributes.EmailAttributeName, contract.GroupAttributes.SearchPattern, contract.GroupAttributes.MemberAttributeName, contract.GroupAttributes.NestedGroupAttributeName, contract.GroupAttributes.GuidAttributeName, string.IsNullOrEmpty(contract.GroupAttributes.GroupPrincipalNameSearchNode) ? string.Empty : contract.GroupAttributes.GroupPrincipalNameSearchNode, string.IsNullOrEmpty(contract.GroupAttributes.LdapBatchQueryGroupSearchPattern) ? string.Empty : contract.GroupAttributes.LdapBatchQueryGroupSearchPattern);

            // CustomAttributeSearchNode gets the same null-to-empty normalization. The schema is
            // assembled from its four parts in general, root DSE, user, group order.
            return new Schema(new GeneralAttributes(contract.GeneralAttributes.ObjectClassAttributeName, contract.GeneralAttributes.ObjectClassUserAttributeValue, contract.GeneralAttributes.ObjectClassGroupAttributeValue, string.IsNullOrEmpty(contract.GeneralAttributes.CustomAttributeSearchNode) ? string.Empty : contract.GeneralAttributes.CustomAttributeSearchNode), new RootDseAttributes(contract.RootDseAttributes.DefaultNamingContextAttributeName), userAttributes, groupAttributes);
        }

        /// <summary>
        /// Converts an instance of an entity to its corresponding contract.
        /// </summary>
        public static SchemaContract ToContract(this Schema entity)
        {
            return Mapper.Map<Schema, SchemaContract>(entity);
        }

        /// <summary>
        /// Converts a contract to its underlying entity.
        /// </summary>
        /// <returns>An instance of <see cref="UserPrincipal"/>.</returns>
        public static UserPrincipal ToEntity(this UserPrincipalContract contract)
        {
            if (contract is null)
            {
                return null;
            }

            var passwordExpiryDate = contract.PasswordExpiryDate;

            // SpecifyKind only relabels the value as UTC without shifting the clock time. A 10:00
            // value with Kind Local or Unspecified stays 10:00 and is marked Utc. A null expiry
            // passes through as null.
            if (passwordExpiryDate.HasValue && passwordExpiryDate.Value.Kind != DateTimeKind.Utc)
            {
                passwordExpiryDate = DateTime.SpecifyKind(passwordExpiryDate.Value, DateTimeKind.Utc);
            }

            // The three custom properties are not constructor parameters, so they are set through
            // the object initializer after construction.
            var entity = new UserPrincipal(contract.Sid, contract.DistinguishedName, contract.AccountName, contract.DisplayName, contract.EmailAddress, contract.UserPrincipalName, passwordExpiryDate, contract.FirstName, contract.MiddleName, contract.LastName, contract.PhoneNumber, contract.DomainName, contract.PrimaryGroupId, contract.Guid)
            {
                CustomProperty1 = contract.CustomProperty1,
                CustomProperty2 = contract.CustomProperty2,
                CustomProperty3 = contract.CustomProperty3
            };

            // Custom attributes are copied pair by pair into the entity's collection. A null
            // collection in the contract leaves the entity's collection untouched.
            if (contract.CustomAttributes is not null)
            {
                foreach (var customAttribute in contract.CustomAttributes)
                {
                    entity.CustomAttributes.Add(customAttribute.Key, customAttribute.Value);
                }
            }

            if (contract.ExtraInformation is not null)
            {
                foreach (var attribute in contract.ExtraInformation)
                {
                    // Each extra-information value is one string split on "||" into an array.
                    // StringSplitOptions.None keeps empty pieces, so "a||b" gives ["a","b"],
                    // "a||||b" gives ["a","","b"], and an empty string gives one empty element. A
                    // null value throws a NullReferenceException.
                    entity.ExtraInformation.Add(attribute.Key, attribute.Value.Split(new[] { "||" }, StringSplitOptions.None));
                }
            }

            return entity;
        }

        /// <summary>
        /// Converts an instance of an entity to its corresponding contract.
        /// </summary>
        public static UserPrincipalContract ToContract(this UserPrincipal entity)
        {
            return Mapper.Map<UserPrincipal, UserPrincipalContract>(entity);
        }

        /// <summary>
        /// Converts an instance of an entity to its corresponding contract.
        /// </summary>
        public static PrincipalAttributeCollectionContract ToContract(this PrincipalAttributeCollection entity)
        {
            return Mapper.Map<PrincipalAttributeCollection, PrincipalAttributeCollectionContract>(entity);
        }

        /// <summary>
        /// Converts a contract to its underlying entity.
        /// </summary>
        /// <returns>An instance of <see cref="GroupPrincipal"/>.</returns>
        public static GroupPrincipal ToEntity(this GroupPrincipalContract contract)
        {
            if (contract is null)
            {
                return null;
            }

            // The group constructor takes only identity fields. Custom attributes and extra
            // information are then copied the same way as for users.
            var entity = new GroupPrincipal(contract.Sid, contract.DistinguishedName, contract.AccountName, contract.DisplayName, contract.EmailAddress, contract.Guid);

            if (contract.CustomAttributes is not null)
            {
                foreach (var customAttribute in contract.CustomAttributes)
                {
                    entity.CustomAttributes.Add(customAttribute.Key, customAttribute.Value);
                }
            }

            if (contract.ExtraInformation is not null)
            {
                foreach (var attribute in contract.ExtraInformation)
                {
                    // Same split as for users: "||" separates items and empty pieces are kept.
                    entity.ExtraInformation.Add(attribute.Key, attribute.Value.Split(new[] { "||" }, StringSplitOptions.None));
                }
            }

            return entity;
        }

        /// <summary>
        /// Converts an instance of an entity to its corresponding contract.
        /// </summary>
        public static GroupPrincipalContract ToContract(this GroupPrincipal entity)
        {
            return Mapper.Map<GroupPrincipal, GroupPrincipalContract>(entity);
        }

        /// <summary>
        /// Converts a contract to its underlying entity.
        /// </summary>
        /// <returns>An instance of <see cref="PrincipalBase"/>.</returns>
        public static PrincipalBase ToEntity(this PrincipalBaseContract contract)
        {
            // Dispatches on the contract's runtime type. A null contract matches neither type
            // pattern and falls to the discard arm, so this overload throws ArgumentException
            // where the concrete overloads return null.
            return contract switch
            {
                UserPrincipalContract userContract => userContract.ToEntity(),
                GroupPrincipalContract groupContract => groupContract.ToEntity(),
                _ => throw new ArgumentException("Unrecognized principal type. Must be either user or group principal."),
            };
        }

        /// <summary>
        /// Converts an instance of an entity to its corresponding contract.
        /// </summary>
        public static PrincipalBaseContract ToContract(this PrincipalBase entity)
        {
            // The same dispatch in the other direction. A null entity, or any PrincipalBase that
            // is neither user nor group, throws ArgumentException instead of reaching AutoMapper.
            return entity switch
            {
                UserPrincipal userEntity => userEntity.ToContract(),
                GroupPrincipal groupEntity => groupEntity.ToContract(),
                _ => throw new ArgumentException("Unrecognized principal type. Must be either user or group principal."),
            };
        }
    }
}
