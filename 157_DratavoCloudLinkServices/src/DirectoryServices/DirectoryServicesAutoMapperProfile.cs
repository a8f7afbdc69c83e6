/*
 * Registers one-way AutoMapper maps from the directory model types to the legacy DirectoryServices
 * contract types of the same names, including the schema attribute types. Most maps rely on
 * AutoMapper matching members by name. The credential map passes the password through
 * TextUtils.ToUnreadableString, and the principal maps convert the free-form ExtraInformation
 * dictionary with GetExtraInfoContract. The maps take effect only once this profile is added to an
 * AutoMapper configuration.
 */
namespace Dratavo.CloudLink.Services.DirectoryServices
{
    #region Usings

    using AutoMapper;
    using System.Collections.Generic;
    using Dratavo.CloudLink.Common;
    using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices;
    using Schemas = Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas;

    #endregion

    /// <summary>
    ///     Provide a mapping for DirectoryServices contracts.
    /// </summary>
    public sealed class DirectoryServicesAutoMapperProfile : Profile
    {
        #region Constructors

        public DirectoryServicesAutoMapperProfile()
        {
            CreateMap<Dratavo.DirectoryServices.Model.AuthenticationType, AuthenticationType>();
            CreateMap<Dratavo.DirectoryServices.Model.ContextProviderType, ContextProviderType>();
            CreateMap<Dratavo.DirectoryServices.Model.EncryptionType, EncryptionType>();
            CreateMap<Dratavo.DirectoryServices.Model.LdapConnectionInfo, LdapConnectionInfo>();
            CreateMap<Dratavo.DirectoryServices.Model.UserCredential, UserCredential>()
                .ForMember(c => c.Password,
                           o => o.MapFrom(e => TextUtils.ToUnreadableString(e.Password)));

            // The same ExtraInformation rule is set on the base map and on both derived principal
            // maps because none of them uses Include or IncludeBase, so a member setting on one
            // map does not carry over to another.
            CreateMap<Dratavo.DirectoryServices.Model.PrincipalBase, PrincipalBase>()
                .ForMember(c => c.ExtraInformation,
                           o => o.MapFrom(e => GetExtraInfoContract(e.ExtraInformation)));
            CreateMap<Dratavo.DirectoryServices.Model.GroupPrincipal, GroupPrincipal>()
                .ForMember(c => c.ExtraInformation,
                           o => o.MapFrom(e => GetExtraInfoContract(e.ExtraInformation)));
            CreateMap<Dratavo.DirectoryServices.Model.UserPrincipal, UserPrincipal>()
                .ForMember(c => c.ExtraInformation,
                           o => o.MapFrom(e => GetExtraInfoContract(e.ExtraInformation)));
            CreateMap<Dratavo.DirectoryServices.Model.PrincipalAttributeCollection, PrincipalAttributeCollection>();

            CreateMap<Dratavo.DirectoryServices.Model.Schemas.GeneralAttributes, Schemas.GeneralAttributes>();
            CreateMap<Dratavo.DirectoryServices.Model.Schemas.GroupAttributes, Schemas.GroupAttributes>();
            CreateMap<Dratavo.DirectoryServices.Model.Schemas.PrincipalAttributes, Schemas.PrincipalAttributes>();
            CreateMap<Dratavo.DirectoryServices.Model.Schemas.RootDseAttributes, Schemas.RootDseAttributes>();
            CreateMap<Dratavo.DirectoryServices.Model.Schemas.UserAttributes, Schemas.UserAttributes>();
            CreateMap<Dratavo.DirectoryServices.Model.Schemas.Schema, Schemas.Schema>();
        }

        /// <summary>
        /// Keeps only entries whose value is a string array, joining its items with "||"; any other
        /// value, including null, is dropped. For example {memberOf: ["a","b"], cn: "x"} becomes
        /// {memberOf: "a||b"}, and an empty input gives an empty dictionary.
        /// </summary>
        private static IDictionary<string, string> GetExtraInfoContract(Dictionary<string, object> extraInformation)
        {
            var extraInfoContract = new Dictionary<string, string>();
            foreach (var key in extraInformation.Keys)
            {
                if (extraInformation[key] is string[])
                    extraInfoContract[key] = string.Join("||", (string[])extraInformation[key]);
            }
            return extraInfoContract;
        }

        #endregion
    }
}
