/*
 * Extension methods convert between contract types and certificate-management model types, and
 * between raw bytes and certificate objects. The model/contract pairs go through the static
 * AutoMapper Mapper, so the matching maps must be configured before the first call. The byte
 * conversions build X509Certificate2 or SignedCms objects directly. Certificate export picks DER
 * or password-protected PFX depending on whether a password is supplied.
 */
using AutoMapper;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement;
using System;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.CloudLink.GrpcServer.Services.CertificateManagement
{
    using CertificateManagement = Dratavo.CertificateManagement;

    public static class Converters
    {

        #region AdcsScepConfiguration

        public static AdcsScepConfiguration ToContract(this CertificateManagement.Model.AdcsScepConfiguration entity)
        {
            return Mapper.Map<CertificateManagement.Model.AdcsScepConfiguration, AdcsScepConfiguration>(entity);
        }

        public static CertificateManagement.Model.AdcsScepConfiguration ToEntity(this AdcsScepConfiguration contract)
        {
            return Mapper.Map<AdcsScepConfiguration, CertificateManagement.Model.AdcsScepConfiguration>(contract);
        }

        #endregion

        #region EstConfiguration

        /// <summary>
        /// Only the contract-to-model direction exists here; RemoteEjbcaManagerServie uses it to
        /// build the authority's EstConfiguration from an incoming request.
        /// </summary>
        public static CertificateManagement.Model.EstConfiguration ToEntity(this EstConfiguration contract)
        {
            return Mapper.Map<EstConfiguration, CertificateManagement.Model.EstConfiguration>(contract);
        }

        #endregion

        #region AdcsConfiguration

        public static AdcsConfiguration ToContract( this CertificateManagement.Model.AdcsConfiguration entity)
        {
            return Mapper.Map<CertificateManagement.Model.AdcsConfiguration, AdcsConfiguration>(entity);
        }

        public static CertificateManagement.Model.AdcsConfiguration ToEntity(this AdcsConfiguration contract)
        {
            return Mapper.Map<AdcsConfiguration, CertificateManagement.Model.AdcsConfiguration>(contract);
        }

        #endregion

        #region CertificateTemplate

        public static CertificateTemplate ToContract(this CertificateManagement.Model.CertificateTemplate entity)
        {
            return Mapper.Map<CertificateManagement.Model.CertificateTemplate, CertificateTemplate>(entity);
        }

        public static CertificateManagement.Model.CertificateTemplate ToEntity(this CertificateTemplate contract)
        {
            return Mapper.Map<CertificateTemplate, CertificateManagement.Model.CertificateTemplate>(contract);
        }
        #endregion

        #region Certificate

        /// <summary>
        /// Converts this Content Byte[] to X509Certificate2 Entity
        /// </summary>
        /// <param name="content"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static X509Certificate2 ToEntity(this byte[] content, string password)
        {
            // Null or zero-length input yields null instead of throwing, so callers such as GetKey
            // can pass a missing certificate straight through and test the result.
            if (content == null || content.Length == 0)
            {
                return null;
            }

            // With a password the bytes are loaded as protected content with Exportable set, so
            // the private key can be exported again later through ToContract. Without a password
            // only the certificate data itself is loaded.
            if (!string.IsNullOrEmpty(password))
            {
                return new X509Certificate2(content, password, X509KeyStorageFlags.Exportable);
            }
            return new X509Certificate2(content);
        }

        #endregion

        #region SignedCms
        /// <summary>
        /// Converts this Content Byte[] to SignedCms Entity (PKCS7)
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static SignedCms ToSignedCms( this byte[] content )
        {
            // Unlike ToEntity there is no empty-input check here, so whatever Decode does with the
            // given bytes decides the outcome.
            SignedCms csCMS = new SignedCms();
            csCMS.Decode( content );
            return csCMS;
        }

        #endregion

        /// <summary>
        /// Returns a Content Byte[] of this Certificate
        /// </summary>
        /// <param name="certificate"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static byte[] ToContract(this X509Certificate certificate, string password)
        {
            // A null certificate gives null. An empty password exports only the DER-encoded
            // certificate. Any other password exports a PFX protected by it, which includes the
            // private key when the certificate carries an exportable one.
            return certificate is null
                       ? null
                       : ( string.IsNullOrEmpty(password)
                               ? certificate.Export(X509ContentType.Cert)
                               : certificate.Export(X509ContentType.Pfx, password));
        }
    }
}
