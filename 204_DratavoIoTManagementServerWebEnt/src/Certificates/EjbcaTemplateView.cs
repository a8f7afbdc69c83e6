using System;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.WebEntities.Settings;

namespace Dratavo.IoT.ManagementServer.WebEntities.Certificates
{
    /// <summary>
    /// Contains Ejbca's template view details.
    /// </summary>
    public class EjbcaTemplateView : CATemplateView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EjbcaTemplateView"/> class.
        /// </summary>
        public EjbcaTemplateView()
        {
        }

        /// <summary>
        /// Gets or sets the alias of the certificate authority template.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "Alias")]
        [System.Text.Json.Serialization.JsonPropertyName("Alias")]
        public string Alias { get; set; }

        /// <summary>
        /// Gets or sets the service url to the Ejbca service.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "serviceUrl")]
        [System.Text.Json.Serialization.JsonPropertyName("serviceUrl")]
        public Uri ServiceUrl { get; set; }

        /// <summary>
        /// Gets or sets Ejbca's authentication type.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "authenticationType")]
        [System.Text.Json.Serialization.JsonPropertyName("authenticationType")]
        public EjbcaAuthenticationType AuthenticationType { get; set; }

        /// <summary>
        /// Gets or sets the CA root certificate.
        /// </summary>
        [JsonProperty(PropertyName = "caRootCertificateInfo")]
        [System.Text.Json.Serialization.JsonPropertyName("caRootCertificateInfo")]
        public string CARootCertificate { get; set; }

        /// <summary>
        /// Gets or sets the CA root certificate description.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "caRootCertificateDesc")]
        [System.Text.Json.Serialization.JsonPropertyName("caRootCertificateDesc")]
        public string CARootCertificateDesc { get; set; }

        /// <summary>
        /// Gets or sets the thumbprint of CA root certificate.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "caRootCertificateThumbprint")]
        [System.Text.Json.Serialization.JsonPropertyName("caRootCertificateThumbprint")]
        public string CARootCertificateThumbprint { get; set; }

        /// <summary>
        /// Gets or sets the Authorization credential (client certificate).
        /// </summary>
        [JsonProperty(PropertyName = "authCredentialCertificateInfo")]
        [System.Text.Json.Serialization.JsonPropertyName("authCredentialCertificateInfo")]
        public string AuthCredentialCertificate { get; set; }

        /// <summary>
        /// Gets or sets the Authorization credential (client certificate) description.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "authCredentialCertificateDesc")]
        [System.Text.Json.Serialization.JsonPropertyName("authCredentialCertificateDesc")]
        public string AuthCredentialCertificateDesc { get; set; }

        /// <summary>
        /// Gets or sets the thumbprint of AuthCredential certificate.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "authCredentialCertificateThumbprint")]
        [System.Text.Json.Serialization.JsonPropertyName("authCredentialCertificateThumbprint")]
        public string AuthCredentialCertificateThumbprint { get; set; }

        /// <summary>
        /// Gets or sets the authorization credential (client certificate) password.
        /// </summary>
        [JsonProperty(PropertyName = "authCredentialCertificatePassword")]
        [System.Text.Json.Serialization.JsonPropertyName("authCredentialCertificatePassword")]
        public SecretView AuthCredentialCertificatePassword { get; set; }

        /// <summary>
        /// Gets or sets the username for Username and Password authentication type.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "username")]
        [System.Text.Json.Serialization.JsonPropertyName("username")]
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password for Username and Password authentication type.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "password")]
        [System.Text.Json.Serialization.JsonPropertyName("password")]
        public SecretView Password { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EjbcaTemplateView"/> class.
        /// </summary>
        /// <param name="certificateAuthorityTemplate">The certificate authority template.</param>
        /// <param name="authorityTemplate">The Ejbca's authority template.</param>
        public EjbcaTemplateView(CertificateAuthorityTemplate certificateAuthorityTemplate, EjbcaTemplate authorityTemplate)
                                : base(certificateAuthorityTemplate)
        {
            // The base constructor runs first and fills the shared authority fields; this
            // constructor then adds only the EJBCA-specific ones.
            Alias = authorityTemplate.Alias;
            AuthenticationType = authorityTemplate.AuthenticationType;
            ServiceUrl = authorityTemplate.ServiceUrl;
            Username = authorityTemplate.Username;
            // Both password fields are always wrapped in a SecretView, even when the stored value
            // is empty, so these properties are never null after this constructor. Any masking of
            // the value happens inside SecretView.
            Password = new SecretView(authorityTemplate.Password);
            CARootCertificateDesc = authorityTemplate.CARootCertificateDesc;
            // The Newtonsoft name for this property is "caRootCertificateInfo", not the property
            // name, and the System.Text.Json name matches it. Both attributes must be renamed
            // together or the two serializers will disagree.
            CARootCertificate = authorityTemplate.CARootCertificate;
            CARootCertificateThumbprint = authorityTemplate.CARootCertificateThumbprint;
            AuthCredentialCertificateDesc = authorityTemplate.AuthCredentialCertificateDesc;
            // Same rule as for the root certificate: it is serialized as
            // "authCredentialCertificateInfo" by both serializers.
            AuthCredentialCertificate = authorityTemplate.AuthCredentialCertificate;
            AuthCredentialCertificateThumbprint = authorityTemplate.AuthCredentialCertificateThumbprint;
            // Wrapped like Password, so it is non-null even when the certificate password is
            // absent.
            AuthCredentialCertificatePassword = new SecretView(authorityTemplate.AuthCredentialCertificatePassword);
        }
    }
}
