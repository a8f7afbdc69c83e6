/*
 * Converts security token service client configuration between the domain model and the legacy
 * contract, field by field in both directions. The enum is converted by its numeric value, so the
 * two SecurityTokenServiceType enums must keep matching values. The root certificate travels in
 * the contract as a Base64 string of the encoded certificate.
 */
namespace Dratavo.CloudLink.Services.Extensions
{
    #region Usings

    using System;
    using System.Security.Cryptography.X509Certificates;
    using Dratavo.CloudLink.Abstractions.LegacyContracts.SecurityTokens;

    #endregion

    public static class SecurityTokensExtensions
    {
        public static SecurityTokenServiceClientConfiguration ToContract(
            this Dratavo.SecurityTokens.Model.SecurityTokenServiceClientConfiguration entity)
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));

            // A missing certificate becomes null; only the raw certificate data is encoded, so no
            // private key is carried.
            return new SecurityTokenServiceClientConfiguration()
                   {
                       CloudLinkId = entity.CloudLinkId,
                       IssuerAddress = entity.IssuerAddress,
                       SecurityTokenServiceType = (SecurityTokenServiceType)entity.SecurityTokenServiceType,
                       TargetAddress = entity.TargetAddress,
                       EnterpriseRootCertificateData = entity.EnterpriseRootCertificate != null
                                                           ? Convert.ToBase64String(entity.EnterpriseRootCertificate.GetRawCertData())
                                                           : null
                   };
        }

        public static Dratavo.SecurityTokens.Model.SecurityTokenServiceClientConfiguration ToEntity(
            this SecurityTokenServiceClientConfiguration contract)
        {
            if (contract == null)
                throw new ArgumentNullException(nameof(contract));

            // Null or empty certificate data gives a null certificate, while a string that is not
            // valid Base64 makes Convert.FromBase64String throw a FormatException.
            return new Dratavo.SecurityTokens.Model.SecurityTokenServiceClientConfiguration()
                   {
                       CloudLinkId = contract.CloudLinkId,
                       IssuerAddress = contract.IssuerAddress,
                       SecurityTokenServiceType = (Dratavo.SecurityTokens.Model.SecurityTokenServiceType)contract.SecurityTokenServiceType,
                       TargetAddress = contract.TargetAddress,
                       EnterpriseRootCertificate = !string.IsNullOrEmpty(contract.EnterpriseRootCertificateData)
                                                       ? new X509Certificate2(Convert.FromBase64String(contract.EnterpriseRootCertificateData))
                                                       : null
                   };
        }
    }
}
