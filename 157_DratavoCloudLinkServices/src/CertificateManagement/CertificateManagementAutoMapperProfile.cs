/*
 * Registers AutoMapper maps in both directions between certificate-management model types and API
 * contract types for ADCS SCEP settings, ADCS settings and certificate templates. On the way to
 * the contract, Uri members become strings named Address and Password members become their
 * EncryptedValue. On the way back, private helpers rebuild Uri and Password objects, and model
 * members the contract doesn't carry are ignored. Each helper turns null or empty input into null.
 */
using System;
using AutoMapper;
using Model = Dratavo.CertificateManagement.Model;
using Contracts = Dratavo.CloudLink.Contracts.CertificateManagement;

namespace Dratavo.CloudLink.Services.CertificateManagement
{
    /// <summary>
    /// Used to configure automapper for certificate management profiles
    /// </summary>
    public sealed class CertificateManagementAutoMapperProfile : Profile
    {
        /// <summary>
        /// Constructor - properties configuration for ADCS SCEP Mapping   
        /// </summary>
        public CertificateManagementAutoMapperProfile()
        {
            // Model to contract: StaticChallenge goes out as its encrypted value, and each Url
            // member is renamed to an Address string.
            CreateMap<Model.AdcsScepConfiguration, Contracts.AdcsScepConfiguration>()
                   .ForMember(c => c.StaticChallenge,
                       o => o.MapFrom(e => ConvertPasswordToString(e.StaticChallenge)))
                   .ForMember(c => c.ServiceAddress,
                       o => o.MapFrom(e => ConvertUriToString(e.ServiceUrl)))
                   .ForMember(c => c.ChallengeAddress,
                       o => o.MapFrom(e => ConvertUriToString(e.ChallengeUrl)));

            // Fingerprint is ignored, so it is not filled from the contract and keeps its default
            // in a newly created model.
            CreateMap<Contracts.AdcsScepConfiguration, Model.AdcsScepConfiguration>()
                   .ForMember(e => e.StaticChallenge,
                       o => o.MapFrom(c => ConvertStringToPassword(c.StaticChallenge)))
                   .ForMember(e => e.ServiceUrl,
                       o => o.MapFrom(c => ConvertStringToUri(c.ServiceAddress)))
                   .ForMember(e => e.ChallengeUrl,
                       o => o.MapFrom(c => ConvertStringToUri(c.ChallengeAddress)))
                   .ForMember(e => e.Fingerprint,
                       o => o.Ignore());

            CreateMap<Model.AdcsConfiguration, Contracts.AdcsConfiguration>()
                .ForMember(c => c.Password,
                    o => o.MapFrom(e => ConvertPasswordToString(e.Password)))
                .ForMember(c => c.PolicyServiceAddress,
                    o => o.MapFrom(e => ConvertUriToString(e.PolicyServiceUrl)))
                .ForMember(c => c.EnrolmentServiceAddress,
                    o => o.MapFrom(e => ConvertUriToString(e.EnrolmentServiceUrl)));

            // The three file and certificate id members are ignored, so these are never filled
            // from contract data.
            CreateMap<Contracts.AdcsConfiguration, Model.AdcsConfiguration>()
                .ForMember(e => e.Password,
                    o => o.MapFrom(c => ConvertStringToPassword(c.Password)))
                .ForMember(e => e.PolicyServiceUrl,
                    o => o.MapFrom(c => ConvertStringToUri(c.PolicyServiceAddress)))
                .ForMember(e => e.EnrolmentServiceUrl,
                    o => o.MapFrom(c => ConvertStringToUri(c.EnrolmentServiceAddress)))
                .ForMember(e => e.CertificateFileId, c => c.Ignore())
                .ForMember(e => e.EnrolmentCertificateId, c => c.Ignore())
                .ForMember(e => e.RootCertificateId, c => c.Ignore());

            // No converters here; members are copied by AutoMapper's matching-name convention.
            CreateMap<Model.CertificateTemplate, Contracts.CertificateTemplate>();

            // Apart from the ignored members, only same-named members are copied. The ignored
            // renewal, key and validity settings keep their destination values or defaults.
            CreateMap<Contracts.CertificateTemplate, Model.CertificateTemplate>()
                .ForMember(e => e.Id, c => c.Ignore())
                .ForMember(e => e.CertificationAuthorityId, c => c.Ignore())
                .ForMember(e => e.ShouldRemoveAfterRenew, c => c.Ignore())
                .ForMember(e => e.UseAutoRenewal, c => c.Ignore())
                .ForMember(e => e.NumberOfDaysForAutoRenewal, c => c.Ignore())
                .ForMember(e => e.PreservePrivateKey, c => c.Ignore())
                .ForMember(e => e.RequireUserAuthentication, c => c.Ignore())
                .ForMember(e => e.Disabled, c => c.Ignore())
                .ForMember(e => e.PublishToLdap, c => c.Ignore())
                .ForMember(e => e.KeyProtection, c => c.Ignore())
                .ForMember(e => e.HashAlgorithm, c => c.Ignore())
                .ForMember(e => e.ValidPeriodUnits, c => c.Ignore())
                .ForMember(e => e.ValidPeriod, c => c.Ignore())
                .ForMember(e => e.CertificateTemplateGuid, c => c.Ignore());
        }

        /// <summary>
        /// Converts uri to string
        /// </summary>
        /// <param name="uri">uri</param>
        /// <returns>uri as string or null if uri is null or empty</returns>
        private static string ConvertUriToString(Uri uri)
        {
            // Also testing OriginalString means a Uri built from an empty string maps to null
            // instead of being read.
            if (uri != null && !string.IsNullOrEmpty(uri.OriginalString))
            {
                return uri.AbsoluteUri;
            }

            return null;
        }

        /// <summary>
        /// Converts string to Uri
        /// </summary>
        /// <param name="address">url to convert</param>
        /// <returns>url as Uri or null if url is null or empty</returns>
        private static Uri ConvertStringToUri(string address)
        {
            if (!string.IsNullOrEmpty(address))
            {
                // A non-empty string that is not an absolute URI, e.g. "host/path", throws
                // UriFormatException, and the exception escapes the mapping call.
                return new Uri(address);
            }

            return null;
        }

        /// <summary>
        /// Converts Password to string
        /// </summary>
        /// <param name="password">password</param>
        /// <returns>encrypted password as string or null if password is null or empty</returns>
        private static string ConvertPasswordToString(Model.Password password)
        {
            // Emptiness is judged on the string that Password's conversion operator yields, but
            // the value returned is EncryptedValue.
            if (!string.IsNullOrEmpty((string)password))
            {
                return password.EncryptedValue;
            }

            return null;
        }

        /// <summary>
        /// Creates Password from encrypted string value 
        /// </summary>
        /// <param name="encryptedPassword">encrypted password as string</param>
        /// <returns>Password</returns>
        private static Model.Password ConvertStringToPassword(string encryptedPassword)
        {
            if (!string.IsNullOrEmpty(encryptedPassword))
            {
                // The string is stored unchanged as EncryptedValue; nothing is encrypted at this
                // point.
                return new Model.Password
                {
                    EncryptedValue = encryptedPassword
                };
            }


            // Null and "" both give null, so an empty password comes back as no Password object
            // rather than an empty one.
            return null;
        }
    }
}
