namespace Dratavo.CloudLink.Services.CertificateManagement
{
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Cryptography.Pkcs;
    using AutoMapper;
    using CertificateManagement = Dratavo.CertificateManagement.Model;
    using Contracts.CertificateManagement;

    /// <summary>
    /// Provides extension methods to convert to and from the defined contracts and associated entities.
    /// </summary>
    public static class Converters
    {
        /// <summary>
        /// Converts a wrapper entity to a contract.
        /// </summary>
        /// <param name="entity">The entity to be converted.</param>
        /// <returns>Returns an equivalent contract.</returns>
        public static AdcsScepConfiguration ToContract(this CertificateManagement.AdcsScepConfiguration entity)
        {
            // These use AutoMapper's static Mapper, which needs every type map here registered
            // before the first call; a pair without a registered map throws.
            return Mapper.Map<CertificateManagement.AdcsScepConfiguration, AdcsScepConfiguration>(entity);
        }

        /// <summary>
        /// Converts a contract to wrapper entity.
        /// </summary>
        /// <param name="contract">The component to be converted.</param>
        /// <returns>Returns an equivalent wrapper entity.</returns>
        public static CertificateManagement.AdcsScepConfiguration ToEntity(this AdcsScepConfiguration contract)
        {
            return Mapper.Map<AdcsScepConfiguration, CertificateManagement.AdcsScepConfiguration>(contract);
        }

        /// <summary>
        /// Converts a wrapper entity to a contract.
        /// </summary>
        /// <param name="entity">The entity to be converted.</param>
        /// <returns>Returns an equivalent contract.</returns>
        public static AdcsConfiguration ToContract(this CertificateManagement.AdcsConfiguration entity)
        {
            return Mapper.Map<CertificateManagement.AdcsConfiguration, AdcsConfiguration>(entity);
        }

        /// <summary>
        /// Converts a contract to wrapper entity.
        /// </summary>
        /// <param name="contract">The component to be converted.</param>
        /// <returns>Returns an equivalent wrapper entity.</returns>
        public static CertificateManagement.AdcsConfiguration ToEntity(this AdcsConfiguration contract)
        {
            return Mapper.Map<AdcsConfiguration, CertificateManagement.AdcsConfiguration>(contract);
        }

        /// <summary>
        /// Converts a wrapper entity to a contract.
        /// </summary>
        /// <param name="entity">The entity to be converted.</param>
        /// <returns>Returns an equivalent contract.</returns>
        public static CertificateTemplate ToContract(this CertificateManagement.CertificateTemplate entity)
        {
            return Mapper.Map<CertificateManagement.CertificateTemplate, CertificateTemplate>(entity);
        }

        /// <summary>
        /// Converts a contract to wrapper entity.
        /// </summary>
        /// <param name="contract">The component to be converted.</param>
        /// <returns>Returns an equivalent wrapper entity.</returns>
        public static CertificateManagement.CertificateTemplate ToEntity(this CertificateTemplate contract)
        {
            return Mapper.Map<CertificateTemplate, CertificateManagement.CertificateTemplate>(contract);
        }

        /// <summary>
        /// Converts contract to certificate entity.
        /// </summary>
        /// <param name="content"> Certificate content. </param>
        /// <param name="password"> Password to access the certificate. </param>
        /// <returns>Certificate from content.</returns>
        public static X509Certificate2 ToEntity(this byte[] content, string password)
        {
            // Null or empty content yields null, so an optional certificate can be absent. GetKey
            // then folds that null in as 1.
            if (content == null || content.Length == 0)
            {
                return null;
            }

            // With a password, the content is read as protected data and the private key is marked
            // Exportable so ToContract can export it again. An empty password counts as no
            // password.
            return !string.IsNullOrEmpty(password) ? new X509Certificate2(content, password, X509KeyStorageFlags.Exportable) : new X509Certificate2(content);
        }

        /// <summary>
        /// Converts content to SignedCms.
        /// </summary>
        /// <param name="content">Encoded content of the SignedCms.</param>
        /// <returns>SignedCms from content.</returns>
        public static SignedCms ToSignedCms(this byte[] content)
        {
            // Decode throws CryptographicException when the bytes are not a valid encoded message.
            var signedCms = new SignedCms();
            signedCms.Decode(content);

            return signedCms;
        }

        /// <summary>
        /// Converts certificate entity to contract.
        /// </summary>
        /// <param name="certificate"> Existing certificate. </param>
        /// <param name="password"> Password to access the certificate. </param>
        /// <returns>Certificate in byte from certificate.</returns>
        public static byte[] ToContract(this X509Certificate certificate, string password)
        {
            // With a password, the output is a PFX that includes the private key, which must be
            // exportable. Without one, only the public certificate is exported. A null certificate
            // gives null.
            return !string.IsNullOrEmpty(password) ? (certificate?.Export(X509ContentType.Pfx, password) ?? null) : (certificate?.Export(X509ContentType.Cert) ?? null);
        }
    }
}
