using Dratavo.Connect.ManagementServer.WebEntities.Certificates;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    /// <summary>
    /// EJBCA authority settings stored as JSON in TemplateJson. The Alias key is capitalized,
    /// unlike the other keys, so stored JSON must use "Alias". Which credentials are used, the
    /// client certificate with its password or the username and password, follows
    /// AuthenticationType. The Info properties hold certificate content under JSON names that
    /// differ from the property names.
    /// </summary>
    public class EjbcaTemplate
    {
        /// <summary>
        /// Gets or sets the alias of the EJBCA authority.
        /// This is the certificate authority name as configured in EJBCA.
        /// </summary>
        [JsonPropertyName("Alias")]
        public string Alias { get; set; }

        /// <summary>
        /// Gets or sets the service url
        /// </summary>
        [JsonPropertyName("serviceUrl")]
        public Uri ServiceUrl { get; set; }
        
        /// <summary>
        /// Gets or sets the authentication type
        /// </summary>
        [JsonPropertyName("authenticationType")]
        public EjbcaAuthenticationType AuthenticationType { get; set; }

        /// <summary>
        /// Gets or sets the certification authority root certificate used to verify the server
        /// </summary>
        [JsonPropertyName("caRootCertificateInfo")]
        public string CARootCertificate { get; set; }

        /// <summary>
        /// Gets or sets the description of the CA root certificate
        /// </summary>
        [JsonPropertyName("caRootCertificateDesc")]
        public string CARootCertificateDesc { get; set; }

        /// <summary>
        /// Gets or sets the thumbprint of the CA root certificate
        /// </summary>
        [JsonPropertyName("caRootCertificateThumbprint")]
        public string CARootCertificateThumbprint { get; set; }

        /// <summary>
        /// Gets or sets the client certificate provided from the authentication credential for EJBCA auth
        /// </summary>
        [JsonPropertyName("authCredentialCertificateInfo")]
        public string AuthCredentialCertificate { get; set; }

        /// <summary>
        /// Gets or sets the description of authentication credential certificate
        /// </summary>
        [JsonPropertyName("authCredentialCertificateDesc")]
        public string AuthCredentialCertificateDesc { get; set; }

        /// <summary>
        /// Gets or sets the thumbprint of authentication credential certificate
        /// </summary>
        [JsonPropertyName("authCredentialCertificateThumbprint")]
        public string AuthCredentialCertificateThumbprint { get; set; }

        /// <summary>
        /// Gets or sets the password of the authentication credential certificate	
        /// </summary>
        [JsonPropertyName("authCredentialCertificatePassword")]
        public string AuthCredentialCertificatePassword { get; set; }

        /// <summary>
        /// Gets or sets the username configured with rest or soap web service interface authentication
        /// </summary>
        [JsonPropertyName("username")]
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password configured with rest or soap web service interface authentication
        /// </summary>
        [JsonPropertyName("password")]
        public string Password { get; set; }
    }
}
