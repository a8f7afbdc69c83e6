using System.Reflection;
using System.Security.Authentication;
using Serilog;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Certificate.Validation;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dratavo.Connect.Common.HealthCheck
{
    /// <summary>
    /// Represents certificate data returned from health check endpoints,
    /// including thumbprint, expiry date, type, protocol and connected components.
    /// </summary>
    public class CertificateData
    {
        /// <summary>
        /// The logger is bound to the declaring type through reflection.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType!);

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateData"/> class.
        /// </summary>
        /// <param name="thumbprint">The certificate thumbprint.</param>
        /// <param name="componentConnectedTo">The component that this component is connected to via this certificate.</param>
        /// <param name="expiryDate">The certificate expiry date.</param>
        /// <param name="certificateType">The certificate type (root, client, server).</param>
        /// <param name="protocol">The TLS protocol used by the certificate.</param>
        /// <param name="componentConnectedFrom">The component this certificate belongs to.</param>
        /// <param name="port">The port associated with the certificate.</param>
        /// <param name="perInstance">Indicates whether the certificate applies to only a specific instance.</param>
        /// <param name="isFromTrustStore">Indicates whether the certificate was retrieved from the Trust Store.</param>
        /// <param name="validationResult">The result of any additional validation performed on the certificate, if applicable.</param>
        public CertificateData(string thumbprint, ComponentType componentConnectedTo, DateTimeOffset expiryDate, CertificateType certificateType, Protocol protocol, ComponentType componentConnectedFrom, int port = -1, bool perInstance = false, bool isFromTrustStore = false, CertificateItemValidationResult? validationResult = null)
        {
            Thumbprint = thumbprint;
            ComponentConnectedTo = componentConnectedTo;
            ComponentConnectedFrom = componentConnectedFrom;

            ExpiryDate = expiryDate;
            Protocol = protocol;
            CertificateType = certificateType;
            // Root certificates are not tied to a component, so their name has no component
            // prefix.
            if (CertificateType != CertificateType.root)
            {
                CertificateName = $"{ComponentConnectedFrom} ";
            }

            // The name is built in order: optional component, protocol, type, then the target for
            // client certificates. For example, "MqttPA Tls12 client certificate connection for
            // X".
            CertificateName += Protocol + " " + CertificateType + " certificate";
            if (CertificateType == CertificateType.client)
            {
                // Only client certificates name the peer component they connect to.
                CertificateName += $" connection for {ComponentConnectedTo}";
            }

            // A port of -1 means no port applies. This is the default and is forced for roots by
            // the mapper.
            Port = port;
            PerInstance = perInstance;
            IsFromTrustStore = isFromTrustStore;
            // This stays null unless a validation warning was found.
            ValidationResult = validationResult;
        }

        /// <summary>
        /// Gets or sets the thumbprint of the certificate.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("thumbprint")]
        [System.Text.Json.Serialization.JsonPropertyName("thumbprint")]
        public string Thumbprint { get; set; }

        /// <summary>
        /// Gets the certificate name.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("certificateName")]
        [System.Text.Json.Serialization.JsonPropertyName("certificateName")]
        public string CertificateName { get; }

        /// <summary>
        /// Gets or sets the certificate expiry date.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("expiryDate")]
        [System.Text.Json.Serialization.JsonPropertyName("expiryDate")]
        public DateTimeOffset ExpiryDate { get; set; }

        /// <summary>
        /// Gets the certificate type (root, client, server).
        /// </summary>
        [Newtonsoft.Json.JsonProperty("certificateType")]
        [System.Text.Json.Serialization.JsonPropertyName("certificateType")]
        public CertificateType CertificateType { get; }

        /// <summary>
        /// Gets the TLS protocol (Tls, Tls11, Tls12, Tls13).
        /// </summary>
        [Newtonsoft.Json.JsonProperty("protocol")]
        [System.Text.Json.Serialization.JsonPropertyName("protocol")]
        public Protocol Protocol { get; }

        /// <summary>
        /// Gets the component this certificate belongs to.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("componentConnectedFrom")]
        [System.Text.Json.Serialization.JsonPropertyName("componentConnectedFrom")]
        public ComponentType ComponentConnectedFrom { get; }

        /// <summary>
        /// Gets the component that this component is connected to via this certificate.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("componentConnectedTo")]
        [System.Text.Json.Serialization.JsonPropertyName("componentConnectedTo")]
        public ComponentType ComponentConnectedTo { get; }

        /// <summary>
        /// Gets or sets the port used by the certificate.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("port")]
        [System.Text.Json.Serialization.JsonPropertyName("port")]
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets whether the certificate is instance-specific.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("perInstance")]
        [System.Text.Json.Serialization.JsonPropertyName("perInstance")]
        public bool PerInstance { get; set; }

        /// <summary>
        /// Gets or sets whether the certificate was read from the Trust Store.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("isFromTrustStore")]
        [System.Text.Json.Serialization.JsonPropertyName("isFromTrustStore")]
        public bool IsFromTrustStore { get; set; }

        /// <summary>
        /// Gets or sets the validation result of the certificate, if any.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("validationResult")]
        [System.Text.Json.Serialization.JsonPropertyName("validationResult")]
        public CertificateItemValidationResult ValidationResult { get; set; }
    }

    /// <summary>
    /// Represents the result of certificate validation, including any warnings and related metadata.
    /// </summary>
    public class CertificateItemValidationResult
    {
        /// <summary>
        /// Gets or sets the validation warning for the certificate.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("warning")]
        [System.Text.Json.Serialization.JsonPropertyName("warning")]
        public CertificateValidationWarning Warning { get; set; }

        /// <summary>
        /// Gets or sets the expected private key length in bits.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("expectedPrivateKeyLength")]
        [System.Text.Json.Serialization.JsonPropertyName("expectedPrivateKeyLength")]
        public int ExpectedPrivateKeyLength { get; set; }

        /// <summary>
        /// Gets or sets the actual private key length in bits.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("actualPrivateKeyLength")]
        [System.Text.Json.Serialization.JsonPropertyName("actualPrivateKeyLength")]
        public int ActualPrivateKeyLength { get; set; }
    }
}
