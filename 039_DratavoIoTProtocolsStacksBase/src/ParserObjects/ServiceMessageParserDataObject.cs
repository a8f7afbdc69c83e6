/*
 * Holds service connection settings, an access token, a callback URL, and CA and filestore
 * certificate PEMs with their SHA-256 hash strings, readable and writable by string key on top of
 * the base store. Setting CallbackUrl also parses it into a Uri, from which host, port and path
 * are derived as read-only, non-serialized values; these throw when no absolute URI is held.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Protocols.Stacks.Base.ParserObjects
{
    public class ServiceMessageParserDataObject : BaseParserObject
    {
        [JsonIgnore]
        private string? _callbackUrl;

        /// <summary>
        /// Null whenever CallbackUrl is null or not an absolute URI; it is recomputed on every set,
        /// so it always matches the current CallbackUrl.
        /// </summary>
        [JsonIgnore]
        private Uri? _callbackUri;

        public override string ParserObjectName => nameof(ServiceMessageParserDataObject);

        [JsonPropertyName(nameof(AccessToken))]
        public string? AccessToken { get; set; }

        [JsonPropertyName(nameof(CallbackUrl))]
        public string? CallbackUrl
        {
            // Automatically sets other fields when this is set.
            get => _callbackUrl;
            set
            {
                _callbackUrl = value;
                // TryCreate writes null into the field on failure, so a relative value such as
                // "cb/x" clears the previous URI instead of leaving it in place.
                Uri.TryCreate(value, UriKind.Absolute, out _callbackUri);
            }
        }

        [JsonIgnore]
        public string CallbackUrlHostname
        {
            // Throws if CallbackUrl is unset or not an absolute URI; this also happens through
            // GetObjectValue. This and the two below are derived from CallbackUrl, which is
            // serialized, so they are left out of the JSON.
            get => _callbackUri == null ? throw new ArgumentNullException(nameof(CallbackUrlHostname), "Callback URI is not defined") : _callbackUri.Host;
        }

        [JsonIgnore]
        public int CallbackUrlPort
        {
            // Uri.Port gives the scheme's default port when the URL names none, e.g. 443 for
            // https.
            get => _callbackUri == null ? throw new ArgumentNullException(nameof(CallbackUrlPort), "Callback URI is not defined") : _callbackUri.Port;
        }

        [JsonIgnore]
        public string CallbackUrlPath
        {
            // AbsolutePath leaves out the query and fragment, and is "/" when the URL has no path.
            get => _callbackUri == null ? throw new ArgumentNullException(nameof(CallbackUrlPath), "Callback URI is not defined") : _callbackUri.AbsolutePath;
        }

        /// <summary>
        /// The PEMs and their hash strings are stored as given; nothing here parses them or checks
        /// one against the other.
        /// </summary>
        [JsonPropertyName(nameof(ConnectCaCertPublicPem))]
        public string? ConnectCaCertPublicPem { get; set; }

        [JsonPropertyName(nameof(ConnectCaCertPublicPemHashSha256))]
        public string? ConnectCaCertPublicPemHashSha256 { get; set; }

        [JsonPropertyName(nameof(ConnectFilestoreCertPublicPem))]
        public string? ConnectFilestoreCertPublicPem { get; set; }

        [JsonPropertyName(nameof(ConnectFilestoreCertPublicPemHashSha256))]
        public string? ConnectFilestoreCertPublicPemHashSha256 { get; set; }
        
        /// <summary>
        /// Named keys are answered from the properties, so they may return null despite the
        /// non-null return type; the three derived keys throw when no absolute callback URI is
        /// held, and a null key falls to the base, which returns null.
        /// </summary>
        public override object GetObjectValue(string key)
        {
            return key switch
            {
                nameof(AccessToken) => AccessToken,
                nameof(CallbackUrl) => CallbackUrl,
                nameof(CallbackUrlHostname) => CallbackUrlHostname,
                nameof(CallbackUrlPort) => CallbackUrlPort,
                nameof(CallbackUrlPath) => CallbackUrlPath,
                nameof(ConnectCaCertPublicPem) => ConnectCaCertPublicPem,
                nameof(ConnectCaCertPublicPemHashSha256) => ConnectCaCertPublicPemHashSha256,
                nameof(ConnectFilestoreCertPublicPem) => ConnectFilestoreCertPublicPem,
                nameof(ConnectFilestoreCertPublicPemHashSha256) => ConnectFilestoreCertPublicPemHashSha256,
                _ => base.GetObjectValue(key),
            };
        }

        /// <summary>
        /// Named keys always succeed, whatever canAddNewItem says, and a null value simply clears
        /// the property; setting CallbackUrl here refreshes the host, port and path too. A null key
        /// goes to the base, which returns false.
        /// </summary>
        public override bool TrySetValue(string key, string value, bool canAddNewItem = true)
        {
            switch (key)
            {
                case nameof(CallbackUrlHostname) or nameof(CallbackUrlPort) or nameof(CallbackUrlPath):
                    return false;  // These properties are read-only.
                case nameof(AccessToken):
                    AccessToken = value;
                    break;
                case nameof(CallbackUrl):
                    CallbackUrl = value;
                    break;
                case nameof(ConnectCaCertPublicPem):
                    ConnectCaCertPublicPem = value;
                    break;
                case nameof(ConnectCaCertPublicPemHashSha256):
                    ConnectCaCertPublicPemHashSha256 = value;
                    break;
                case nameof(ConnectFilestoreCertPublicPem):
                    ConnectFilestoreCertPublicPem = value;
                    break;
                case nameof(ConnectFilestoreCertPublicPemHashSha256):
                    ConnectFilestoreCertPublicPemHashSha256 = value;
                    break;
                default:
                    return base.TrySetValue(key, value, canAddNewItem);
            }
            return true;
        }
    }
}
