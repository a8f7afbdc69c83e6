/*
 * Holds values that template processing reads and writes by string key: an access token, a
 * callback URL, and certificate PEM strings with their SHA-256 hashes. Setting CallbackUrl also
 * tries to parse it into an absolute Uri kept in a private field, and the hostname, port and path
 * getters read from that Uri. Those three getters throw when no URL was set or the last one set
 * was not absolute. GetObjectValue and TrySetValue map each known key to its property and pass any
 * other key to the base class.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Protocols.Stacks.Base.ParserObjects
{
    /// <summary>
    /// An object to hold data made available to za Message Service Strategies.  Only used as an input to the TemplateProcessingServiceManager
    /// </summary>
    public class ServiceMessageParserDataObject : BaseParserObject
    {
        /// <inheritdoc/>
        public override string ParserObjectName => "ServiceMessageParserDataObject";

        /// <summary>
        /// Gets or sets the token.
        /// </summary>
        [JsonPropertyName("AccessToken")]
        public string? AccessToken { get; set; }

        [JsonIgnore]
        private string? _callbackUrl;
        /// <summary>
        /// Gets or sets the OTP callback URL.
        /// </summary>
        [JsonPropertyName("CallbackUrl")]
        public string? CallbackUrl {
            get => _callbackUrl;
            set {
                _callbackUrl = value;
                Uri.TryCreate(value, UriKind.Absolute, out _callbackUri);
            }
        }

        [JsonIgnore]
        private Uri? _callbackUri;

        /// <summary>
        /// Gets the host name of the callback URL. This and the two below are derived from
        /// CallbackUrl, which is serialized, so they are left out of the JSON.
        /// </summary>
        [JsonIgnore]
        public string CallbackUrlHostname {
            get {
                if (_callbackUri == null) {
                    throw new ArgumentNullException(nameof(CallbackUrlHostname), "Callback URI is not defined");
                }
                return _callbackUri.Host;
            }
        }

        /// <summary>
        /// Gets the port of the callback URL.
        /// </summary>
        [JsonIgnore]
        public int CallbackUrlPort {
            get {
                if (_callbackUri == null) {
                    throw new ArgumentNullException(nameof(CallbackUrlPort), "Callback URI is not defined");
                }
                return _callbackUri.Port;
            }
        }

        /// <summary>
        /// Gets the path of the callback URL.
        /// </summary>
        [JsonIgnore]
        public string CallbackUrlPath {
            get {
                if (_callbackUri == null) {
                    throw new ArgumentNullException(nameof(CallbackUrlPath), "Callback URI is not defined");
                }
                return _callbackUri.AbsolutePath;
            }
        }


        [JsonPropertyName("ConnectCaCertPublicPem")]
        public string? ConnectCaCertPublicPem { get; set; }

        [JsonPropertyName("ConnectCaCertPublicPemHashSha256")]
        public string? ConnectCaCertPublicPemHashSha256 { get; set; }

        [JsonPropertyName("ConnectFilestoreCertPublicPem")]
        public string? ConnectFilestoreCertPublicPem { get; set; }

        [JsonPropertyName("ConnectFilestoreCertPublicPemHashSha256")]
        public string? ConnectFilestoreCertPublicPemHashSha256 { get; set; }

        /// <summary>
        /// The switch calls the derived getters, so asking for a hostname, port or path key throws
        /// when no valid absolute callback URL is set.
        /// </summary>
        public override object? GetObjectValue(string key) => key switch
        {
            "AccessToken" => AccessToken,
            "CallbackUrl" => CallbackUrl,
            "CallbackUrlHostname" => CallbackUrlHostname,
            "CallbackUrlPort" => CallbackUrlPort,
            "CallbackUrlPath" => CallbackUrlPath,
            "ConnectCaCertPublicPem" => ConnectCaCertPublicPem,
            "ConnectCaCertPublicPemHashSha256" => ConnectCaCertPublicPemHashSha256,
            "ConnectFilestoreCertPublicPem" => ConnectFilestoreCertPublicPem,
            "ConnectFilestoreCertPublicPemHashSha256" => ConnectFilestoreCertPublicPemHashSha256,
            _ => base.GetObjectValue(key)
        };

        public override bool TrySetValue(string key, string value, bool canAddNewItem = true)
        {
            switch (key)
            {
                // The derived keys cannot be set by key; their values come only from CallbackUrl,
                // so a set attempt reports failure instead of storing a separate value.
                case "CallbackUrlHostname":
                case "CallbackUrlPort":
                case "CallbackUrlPath":
                    return false;
                case "AccessToken":
                    AccessToken = value;
                    break;
                case "CallbackUrl":
                    // Assigning through the property rather than the field keeps the parsed Uri in
                    // step with the new string.
                    CallbackUrl = value;
                    break;
                case "ConnectCaCertPublicPem":
                    ConnectCaCertPublicPem = value;
                    break;
                case "ConnectCaCertPublicPemHashSha256":
                    ConnectCaCertPublicPemHashSha256 = value;
                    break;
                case "ConnectFilestoreCertPublicPem":
                    ConnectFilestoreCertPublicPem = value;
                    break;
                case "ConnectFilestoreCertPublicPemHashSha256":
                    ConnectFilestoreCertPublicPemHashSha256 = value;
                    break;
                default:
                    // Any key not named here goes to the base class, which receives canAddNewItem
                    // to decide whether an unknown key may be added.
                    return base.TrySetValue(key, value, canAddNewItem);
            }

            // Each named key is stored as given without validation, so these cases always report
            // success.
            return true;
        }
    }
}
