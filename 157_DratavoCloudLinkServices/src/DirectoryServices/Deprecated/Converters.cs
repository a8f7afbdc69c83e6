using System;
using System.Collections.Generic;
using AutoMapper;
using Dratavo.CloudLink.Common;
using contract = Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices;
using model = Dratavo.DirectoryServices.Model;
using Dratavo.DirectoryServices.Model.Schemas;

namespace Dratavo.CloudLink.Services.DirectoryServices.Deprecated
{
    /// <summary>
    /// Extensions for mapping contracts to entities 
    /// </summary>
    public static class Converters
    {
        #region LdapConnectionInfo

        /// <summary>
        /// Converts from contract to entity <see cref="model.LdapConnectionInfo"/>.
        /// </summary>
        /// <param name="contract">The contract instance.</param>
        /// <returns>The structure.</returns>
        public static model.LdapConnectionInfo ToEntity(this contract.LdapConnectionInfo contract)
        {
            if (contract == null)
            {
                return null;
            }
            // The CloudLink id and the Azure application are always left unset here, because the
            // contract has no field for them.
            return new model.LdapConnectionInfo(
                contract.Server,
                contract.Port,
                (model.EncryptionType)contract.EncryptionType,
                contract.AcceptUntrustedCertificate,
                (model.AuthenticationType)contract.AuthenticationType,
                contract.UserCredential.ToEntity(),
                contract.RootContainer,
                (model.ContextProviderType)contract.ProviderType,
                contract.Schema.ToEntity(),
                cloudLinkId: null,
                followReferrals: contract.FollowReferrals,
                followStaticReferrals: contract.FollowStaticReferrals,
                azureApplicationId: null,
                azureGraphApiAddress: null);
        }

        /// <summary>
        /// Converts from entity to contract <see cref="contract.LdapConnectionInfo"/>.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>The <see cref="contract.LdapConnectionInfo"/> structure.</returns>
        public static contract.LdapConnectionInfo ToContract(this model.LdapConnectionInfo entity)
        {
            // Relies on an AutoMapper map from the model type to the contract type being
            // configured before first use.
            return Mapper.Map<model.LdapConnectionInfo, contract.LdapConnectionInfo>(entity);
        }
        #endregion

        #region UserCredential
        /// <summary>
        /// Converts from contract to entity <see cref="model.UserCredential"/>.
        /// </summary>
        /// <param name="contract">The contract structure.</param>
        /// <returns>The <see cref="model.UserCredential"/> structure.</returns>
        public static model.UserCredential ToEntity(this contract.UserCredential contract)
        {
            if (contract == null)
            {
                return null;
            }
            return new model.UserCredential(contract.Name, TextUtils.FromUnreadableString(contract.Password));
        }

        /// <summary>
        /// Converts from entity to contract <see cref="contract.UserCredential"/>.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>The <see cref="contract.UserCredential"/> structure.</returns>
        public static contract.UserCredential ToContract(this model.UserCredential entity)
        {
            return Mapper.Map<model.UserCredential, contract.UserCredential>(entity);
        }
        #endregion

        #region spec Schema
        /// <summary>
        /// Converts from contract to entity <see cref="model.Schemas.Schema"/>.
        /// </summary>
        /// <param name="contract">The contract instance.</param>
        /// <returns>The structure instance.</returns>
        public static model.Schemas.Schema ToEntity(this contract.Schemas.Schema contract)
        {
            if (contract == null)
            {
                return null;
            }

            // UserAttributes and GroupAttributes on the contract must be non-null; only
            // CustomAttributeNames may be absent, and the whole schema maps to null only when the
            // contract itself is null.
            var userAttributes = new UserAttributes(contract.UserAttributes.IdAttributeName,
                contract.UserAttributes.CommonNameAttributeName, contract.UserAttributes.AccountNameAttributeName,
                contract.UserAttributes.EmailAttributeName, contract.UserAttributes.SearchPattern,
                contract.UserAttributes.AddUserSearchPattern, contract.UserAttributes.UserPrincipalNameAttributeName,
                contract.UserAttributes.PasswordLastSetTimeAttributeName, contract.UserAttributes.FirstNameAttributeName,
                contract.UserAttributes.MiddleNameAttributeName, contract.UserAttributes.LastNameAttributeName,
                contract.UserAttributes.PhoneNumberAttributeName, contract.UserAttributes.SsoSearchPattern,
                contract.UserAttributes.GuidAttributeName);
            // A null list of custom attribute names leaves the entity's own list empty instead of
            // failing.
            if (contract.UserAttributes.CustomAttributeNames != null)
            {
                userAttributes.CustomAttributeNames.AddRange(contract.UserAttributes.CustomAttributeNames);
            }

            // Unlike users, groups carry no custom attribute names, so nothing is copied after
            // construction.
            GroupAttributes groupAttributes = new GroupAttributes(contract.GroupAttributes.IdAttributeName,
                contract.GroupAttributes.CommonNameAttributeName, contract.GroupAttributes.AccountNameAttributeName,
                contract.GroupAttributes.EmailAttributeName, contract.GroupAttributes.SearchPattern,
                contract.GroupAttributes.MemberAttributeName, contract.GroupAttributes.NestedGroupAttributeName,
                contract.GroupAttributes.GuidAttributeName);

            // GeneralAttributes and RootDseAttributes are dereferenced directly, so a schema
            // missing either throws NullReferenceException.
            return new model.Schemas.Schema(
                new GeneralAttributes(
                    contract.GeneralAttributes.ObjectClassAttributeName,
                    contract.GeneralAttributes.ObjectClassUserAttributeValue,
                    contract.GeneralAttributes.ObjectClassGroupAttributeValue),
                new RootDseAttributes(contract.RootDseAttributes.DefaultNamingContextAttributeName),
                userAttributes,
                groupAttributes);
        }

        /// <summary>
        /// Converts from entity to contract <see cref="contract.Schemas.Schema"/>.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>The <see cref="contract.Schemas.Schema"/> structure.</returns>
        public static contract.Schemas.Schema ToContract(this model.Schemas.Schema entity)
        {
            return Mapper.Map<model.Schemas.Schema, contract.Schemas.Schema>(entity);
        }
        #endregion

        #region spec UserPrincipal, GroupPrincipal
        /// <summary>
        /// Converts from contract to entity <see cref="model.UserPrincipal"/>.
        /// </summary>
        /// <param name="contract">The contract structure.</param>
        /// <returns>The <see cref="model.UserPrincipal"/> structure.</returns>
        public static model.UserPrincipal ToEntity(this contract.UserPrincipal contract)
        {
            if (contract == null)
            {
                return null;
            }
            // The contract user carries only the members common to all principals, so the
            // user-only values (UPN, password expiry, names, phone, domain) stay unset.
            var userPrincipal = new model.UserPrincipal(
                contract.Sid,
                contract.DistinguishedName,
                contract.AccountName,
                contract.DisplayName,
                contract.EmailAddress,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                contract.PrimaryGroupId,
                contract.Guid);
            // Keys are added one by one, so a key already present in the entity's collection makes
            // Add throw.
            if (contract.CustomAttributes != null)
            {
                foreach (var item in contract.CustomAttributes)
                {
                    userPrincipal.CustomAttributes.Add(item.Key, item.Value);
                }
            }

            if (contract.ExtraInformation != null)
            {
                foreach (var item in contract.ExtraInformation)
                {
                    // Each value is split on the "||" separator with empty parts kept, so "a||||b"
                    // yields three items: "a", "", "b". A null value throws.
                    userPrincipal.ExtraInformation.Add(item.Key, item.Value.Split(new[] { "||" }, StringSplitOptions.None));
                }
            }

            return userPrincipal;
        }

        /// <summary>
        /// Converts from entity to contract <see cref="contract.UserPrincipal"/>.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>The <see cref="contract.UserPrincipal"/> structure.</returns>
        public static contract.UserPrincipal ToContract(this model.UserPrincipal entity)
        {
            return Mapper.Map<model.UserPrincipal, contract.UserPrincipal>(entity);
        }

        /// <summary>
        /// Converts from entity to contract <see cref="T:Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.PrincipalAttributeCollection" />.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>The <see cref="T:Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.PrincipalAttributeCollection" /> structure.</returns>
        public static contract.PrincipalAttributeCollection ToContract(this model.PrincipalAttributeCollection entity)
        {
            return Mapper.Map<model.PrincipalAttributeCollection, contract.PrincipalAttributeCollection>(entity);
        }

        /// <summary>
        /// Converts from contract to entity <see cref="model.GroupPrincipal"/>.
        /// </summary>
        /// <param name="contract">The contract structure.</param>
        /// <returns>The <see cref="model.GroupPrincipal"/> structure.</returns>
        public static model.GroupPrincipal ToEntity(this contract.GroupPrincipal contract)
        {
            if (contract == null)
            {
                return null;
            }
            var groupPrincipal = new model.GroupPrincipal(
                contract.Sid,
                contract.DistinguishedName,
                contract.AccountName,
                contract.DisplayName,
                contract.EmailAddress,
                contract.Guid
            );

            if (contract.CustomAttributes != null)
            {
                foreach (var item in contract.CustomAttributes)
                {
                    groupPrincipal.CustomAttributes.Add(item.Key, item.Value);
                }
            }
            if (contract.ExtraInformation != null)
            {
                foreach (var item in contract.ExtraInformation)
                {
                    // Same "||" split as for users; empty segments are kept and a null value
                    // throws.
                    groupPrincipal.ExtraInformation.Add(item.Key, item.Value.Split(new[] { "||" }, StringSplitOptions.None));
                }
            }
            return groupPrincipal;
        }

        /// <summary>
        /// Converts from entity to contract <see cref="contract.GroupPrincipal"/>.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>The <see cref="contract.GroupPrincipal"/> structure.</returns>
        public static contract.GroupPrincipal ToContract(this model.GroupPrincipal entity)
        {
            return Mapper.Map<model.GroupPrincipal, contract.GroupPrincipal>(entity);
        }

        /// <summary>
        /// Converts from contract to entity <see cref="model.PrincipalBase"/>.
        /// </summary>
        /// <param name="contract">The contract instance.</param>
        /// <returns>The entity instance.</returns>
        public static model.PrincipalBase ToEntity(this contract.PrincipalBase contract)
        {
            // A null contract matches no case and ends in the ArgumentException, unlike the typed
            // overloads which return null.
            switch (contract)
            {
                // The derived type decides which typed overload runs, so calling through the base
                // type still reaches user or group specific mapping.
                case contract.UserPrincipal u:
                    return u.ToEntity();
                case contract.GroupPrincipal g:
                    return g.ToEntity();
                default:
                    throw new ArgumentException("Unrecognized principal type. Must be either user or group principal.");
            }
        }

        /// <summary>
        /// Converts from entity to contract <see cref="contract.PrincipalBase"/>.
        /// </summary>
        /// <param name="entity">The entity instance.</param>
        /// <returns>The contract instance.</returns>
        public static contract.PrincipalBase ToContract(this model.PrincipalBase entity)
        {
            // A null entity matches no pattern and throws ArgumentException instead of returning
            // null.
            switch (entity)
            {
                case model.UserPrincipal u:
                    return u.ToContract();
                case model.GroupPrincipal g:
                    return g.ToContract();
                default:
                    throw new ArgumentException("Unrecognized principal type. Must be either user or group principal.");
            }
        }
        #endregion
    }
}
