/*
 * View model for an EJBCA certificate authority template, extending CATemplateView with connection
 * and credential fields. The two-argument constructor passes the common template to the base
 * constructor, then copies the EJBCA-specific fields. Both password values are wrapped in
 * SecretView rather than kept as strings. CATemplateViewJsonConverter deserializes into this type
 * when authorityType is EJBCA, and the parameterless constructor serves that path.
 */
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;

using System;
using System.Text.Json.Serialization;

using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities.Certificates
{
    /// <summary>
    /// Defines the view model for EJBCA template.
    /// </summary>
    public class EjbcaTemplateView : CATemplateView
    {
        /// <summary>
        /// Leaves every property at its default. System.Text.Json needs this parameterless
        /// constructor because the class also has a parameterized one with no constructor
        /// attribute.
        /// </summary>
        public EjbcaTemplateView()
        {
        }

        /// <summary>
        /// The common template fields are set by the base constructor first; this body then fills
        /// only the EJBCA fields.
        /// </summary>
        public EjbcaTemplateView(CertificateAuthorityTemplate certificateAuthorityTemplate, EjbcaTemplate authorityTemplate)
            : base(certificateAuthorityTemplate)
        {
            Alias = authorityTemplate.Alias;
            AuthenticationType = authorityTemplate.AuthenticationType;
            ServiceUrl = authorityTemplate.ServiceUrl;
            Username = authorityTemplate.Username;
            // Wraps the stored password in a SecretView, so the view exposes no plain string
            // property for it.
            Password = new SecretView(authorityTemplate.Password);
            CARootCertificateDesc = authorityTemplate.CARootCertificateDesc;
            CARootCertificate = authorityTemplate.CARootCertificate;
            CARootCertificateThumbprint = authorityTemplate.CARootCertificateThumbprint;
            AuthCredentialCertificateDesc = authorityTemplate.AuthCredentialCertificateDesc;
            AuthCredentialCertificate = authorityTemplate.AuthCredentialCertificate;
            AuthCredentialCertificateThumbprint = authorityTemplate.AuthCredentialCertificateThumbprint;
            // The credential certificate password is wrapped the same way as Password.
            AuthCredentialCertificatePassword = new SecretView(authorityTemplate.AuthCredentialCertificatePassword);
        }

        /// <summary>
        /// The JSON key is "Alias" with a capital A, unlike the camel-case keys around it. Clients
        /// must send that exact casing when matching is case-sensitive.
        /// </summary>
        [JsonProperty("Alias")]
        [JsonPropertyName("Alias")]
        public string Alias { get; set; }

        /// <summary>
        /// Typed as Uri here, whereas the SCEP view keeps its service URL as a string.
        /// </summary>
        [JsonProperty("serviceUrl")]
        [JsonPropertyName("serviceUrl")]
        public Uri ServiceUrl { get; set; }

        [JsonProperty("authenticationType")]
        [JsonPropertyName("authenticationType")]
        public EjbcaAuthenticationType AuthenticationType { get; set; }

        /// <summary>
        /// The JSON key "caRootCertificateInfo" differs from the property name.
        /// </summary>
        [JsonProperty("caRootCertificateInfo")]
        [JsonPropertyName("caRootCertificateInfo")]
        public string CARootCertificate { get; set; }


        [JsonProperty("caRootCertificateDesc")]
        [JsonPropertyName("caRootCertificateDesc")]
        public string CARootCertificateDesc { get; set; }


        [JsonProperty("caRootCertificateThumbprint")]
        [JsonPropertyName("caRootCertificateThumbprint")]
        public string CARootCertificateThumbprint { get; set; }


        /// <summary>
        /// The JSON key "authCredentialCertificateInfo" differs from the property name.
        /// </summary>
        [JsonProperty("authCredentialCertificateInfo")]
        [JsonPropertyName("authCredentialCertificateInfo")]
        public string AuthCredentialCertificate { get; set; }


        [JsonProperty("authCredentialCertificateDesc")]
        [JsonPropertyName("authCredentialCertificateDesc")]
        public string AuthCredentialCertificateDesc { get; set; }


        [JsonProperty("authCredentialCertificateThumbprint")]
        [JsonPropertyName("authCredentialCertificateThumbprint")]
        public string AuthCredentialCertificateThumbprint { get; set; }

        [JsonProperty("authCredentialCertificatePassword")]
        [JsonPropertyName("authCredentialCertificatePassword")]
        public SecretView AuthCredentialCertificatePassword { get; set; }


        [JsonProperty("username")]
        [JsonPropertyName("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        [JsonPropertyName("password")]
        public SecretView Password { get; set; }
    }
}
