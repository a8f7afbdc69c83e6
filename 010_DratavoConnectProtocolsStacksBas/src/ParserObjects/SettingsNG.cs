using System;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Protocols.Stacks.Base.ParserObjects
{
    public class SettingsNG : BaseParserObject
    {
        private string? _token;
        private string? _refreshToken;
        private long _expirationTimeTicks;
        private string? _apiKey;
        private string? _apiSecret;
        private string? _clientId;
        private string? _clientSecret;
        private string? _apiIpAddress;
        private JsonNode? _jsonNode;
        private string? _subscriberId;
        private string? _auxiliaryInt1;
        private string? _auxiliaryString1;

        public override string ParserObjectName => "Settings";

        /// <summary>
        /// Token that is currently being used for authentication.
        /// </summary>
        [JsonPropertyName("Token")]
        public string? Token
        {
            get => this.GetValue(ref _token);
            set => this.SetValue(ref _token, value);
        }

        /// <summary>
        /// Refresh token that can be used to obtain a new <see cref="Token"/>.
        /// </summary>
        [JsonPropertyName("RefreshToken")]
        public string? RefreshToken
        {
            get => this.GetValue(ref _refreshToken);
            set => this.SetValue(ref _refreshToken, value);
        }

        /// <summary>
        /// The time <see cref="Token"/> expires.
        /// This is UTC time.
        /// </summary>
        [JsonPropertyName("ExpirationTime")]
        public DateTimeOffset ExpirationTime
        {
            // The stored ticks are always UTC, so the getter rebuilds the time with a zero offset;
            // a value set with any offset reads back as the same instant in UTC.
            get => new(GetValue(ref _expirationTimeTicks), TimeSpan.Zero);
            set => SetValue(ref _expirationTimeTicks, value.UtcTicks);
        }

        /// <summary>
        /// The API key used to obtain the <see cref="Token"/>.
        /// </summary>
        [JsonPropertyName("ApiKey")]
        public string? ApiKey
        {
            get => this.GetValue(ref _apiKey);
            set => this.SetValue(ref _apiKey, value);
        }

        /// <summary>
        /// The API secret used to obtain the <see cref="Token"/>.
        /// </summary>
        /// <remarks>
        /// This would look weird for Connect API which uses credentials flow with only
        /// <see cref="ClientId"/> and <see cref="ClientSecret"/>, but let's not tie this class to specific
        /// API anyway.
        /// </remarks>
        [JsonPropertyName("ApiSecret")]
        public string? ApiSecret
        {
            get => this.GetValue(ref _apiSecret);
            set => this.SetValue(ref _apiSecret, value);
        }

        /// <summary>
        /// The client ID used to obtain the <see cref="Token"/>.
        /// </summary>
        [JsonPropertyName("ClientId")]
        public string? ClientId
        {
            get => this.GetValue(ref _clientId);
            set => this.SetValue(ref _clientId, value);
        }

        /// <summary>
        /// The client secret used to obtain the <see cref="Token"/>.
        /// </summary>
        [JsonPropertyName("ClientSecret")]
        public string? ClientSecret
        {
            get => this.GetValue(ref _clientSecret);
            set => this.SetValue(ref _clientSecret, value);
        }

        /// <summary>
        /// API IP address that <see cref="Token"/> was obtained from.
        /// </summary>
        [JsonPropertyName("ApiIpAddress")]
        public string? ApiIpAddress
        {
            get => this.GetValue(ref _apiIpAddress);
            set => this.SetValue(ref _apiIpAddress, value);
        }
        
        /// <summary>
        /// Some additional settings as JSON value.
        /// </summary>
        [JsonPropertyName("JsonNode")]
        public JsonNode? JsonNode
        {
            get => this.GetValue(ref _jsonNode);
            set => this.SetValue(ref _jsonNode, value);
        }

        /// <summary>
        /// Some additional provided by caller.
        /// </summary>
        [JsonPropertyName("SubscriberId")]
        public string? SubscriberId
        {
            get => this.GetValue(ref _subscriberId);
            set => this.SetValue(ref _subscriberId, value);
        }

        /// <summary>
        /// Some additional provided by caller.
        /// </summary>
        [JsonPropertyName("AuxiliaryInt1")]
        public string? AuxiliaryInt1
        {
            get => this.GetValue(ref _auxiliaryInt1);
            set => this.SetValue(ref _auxiliaryInt1, value);
        }

        /// <summary>
        /// Some additional provided by caller.
        /// </summary>
        [JsonPropertyName("AuxiliaryString1")]
        public string? AuxiliaryString1
        {
            get => this.GetValue(ref _auxiliaryString1);
            set => this.SetValue(ref _auxiliaryString1, value);
        }

        /// <summary>
        /// ExpirationTime can be read by this name but not set by it; setting uses the key
        /// "Expires" with seconds from now.
        /// </summary>
        public override object? GetObjectValue(string key) => key switch
        {
            "ApiKey" => ApiKey,
            "ApiSecret" => ApiSecret,
            "ClientId" => ClientId,
            "JsonNode" => JsonNode,
            "ClientSecret" => ClientSecret,
            "RefreshToken" => RefreshToken,
            "ApiIpAddress" => ApiIpAddress,
            "SubscriberId" => SubscriberId,
            "Token" => Token,
            "ExpirationTime" => ExpirationTime,
            "AuxiliaryInt1" => AuxiliaryInt1,
            "AuxiliaryString1" => AuxiliaryString1,
            _ => base.GetObjectValue(key),
        };
        
        public override bool TrySetValue(string key, string value, bool canAddNewItem = true)
        {
            switch (key)
            {
                case "ApiKey":
                    ApiKey = value;
                    break;
                case "ApiSecret":
                    ApiSecret = value;
                    break;
                case "ClientId":
                    ClientId = value;
                    break;
                case "JsonNode":
                    // Blank text is rejected; other text is parsed as JSON, and JsonNode.Parse
                    // throws on invalid JSON instead of returning false.
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        return false;
                    }
                    JsonNode = JsonNode.Parse(value)!;
                    break;
                case "ClientSecret":
                    ClientSecret = value;
                    break;
                case "RefreshToken":
                    RefreshToken = value;
                    break;
                case "ApiIpAddress":
                    ApiIpAddress = value;
                    break;
                case "SubscriberId":
                    SubscriberId = value;
                    break;
                case "Token":
                    Token = value;
                    break;
                case "Expires":
                    double expiresIn;
                    // The value is seconds from the moment of this call. Integer text is tried
                    // first, then decimal text, so "3600" sets expiry one hour from now and "1.5"
                    // 1.5 seconds from now. Any other text returns false and leaves the expiry
                    // unchanged.
                    if (int.TryParse(value, out int expiresInInt))
                    {
                        expiresIn = expiresInInt;
                    }
                    else if (!double.TryParse(value, out expiresIn))
                    {
                        return false;
                    }
                    ExpirationTime = DateTimeOffset.UtcNow.AddSeconds(expiresIn);
                    break;
                case "AuxiliaryInt1":
                    AuxiliaryInt1 = value;
                  break;
                case "AuxiliaryString1":
                    AuxiliaryString1 = value;
                    break;
                default:
                    // Keys not listed here are passed to the base class along with canAddNewItem.
                    return base.TrySetValue(key, value, canAddNewItem);
            }

            return true;
        }
    }
}
