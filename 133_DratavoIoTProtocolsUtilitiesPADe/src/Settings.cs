/*
 * Holds credentials, tokens, an address and free-form values for a connection, serialized to JSON
 * under the same property names. GetJsonToken and SetToken give access by name for the
 * IParserDataObject contract, and both are virtual so derived classes can add names. The two
 * methods accept different name sets. "Expires" takes a lifetime in seconds and stores an absolute
 * ExpirationTime, which is read back under "ExpirationTime". XmlNode is reachable through neither
 * method.
 */
namespace Dratavo.IoT.Protocols.Utilities.PADefinitions
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Reflection;
    using Common.Logging;

    public partial class Settings : IParserDataObject
    {
        private static readonly ILogWrapper Log =
            GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        [JsonProperty("Token")] public string Token { get; set; }

        [JsonProperty("RefreshToken")] public string RefreshToken { get; set; }

        [JsonProperty("ExpirationTime")] public DateTimeOffset ExpirationTime { get; set; }

        [JsonProperty("ApiKey")] public string ApiKey { get; set; }

        [JsonProperty("ApiSecret")] public string ApiSecret { get; set; }

        [JsonProperty("ClientId")] public string ClientId { get; set; }

        [JsonProperty("ClientSecret")] public string ClientSecret { get; set; }

        [JsonProperty("ApiIpAddress")] public string ApiIpAddress { get; set; }

        [JsonProperty("JsonNode")] public JToken JsonNode { get; set; }

        [JsonIgnore] public string XmlNode { get; set; }

        [JsonProperty("SubscriberId")] public string SubscriberId { get; set; }

        [JsonProperty("AuxiliaryInt1")] public string AuxiliaryInt1 { get; set; }

        [JsonProperty("AuxiliaryString1")] public string AuxiliaryString1 { get; set; }

        /// <summary>
        /// An unknown name returns null. ExpirationTime becomes a date token through the implicit
        /// conversion.
        /// </summary>
        public virtual JToken GetJsonToken(string name)
        {
            JToken token = null;

            switch (name)
            {
                case "ApiKey":
                    token = ApiKey;
                    break;
                case "ApiSecret":
                    token = ApiSecret;
                    break;
                case "ClientId":
                    token = ClientId;
                    break;
                case "ClientSecret":
                    token = ClientSecret;
                    break;
                case "RefreshToken":
                    token = RefreshToken;
                    break;
                case "Token":
                    token = Token;
                    break;
                case "ExpirationTime":
                    token = ExpirationTime;
                    break;
                case "ApiIpAddress":
                    token = ApiIpAddress;
                    break;
                case "JsonNode":
                    token = JsonNode;
                    break;
                case "SubscriberId":
                    token = SubscriberId;
                    break;
                case "AuxiliaryInt1":
                    token = AuxiliaryInt1;
                    break;
                case "AuxiliaryString1":
                    token = AuxiliaryString1;
                    break;
            }

            return token;
        }

        /// <summary>
        /// Returns false only for an unknown name, which is logged at debug level. A known name
        /// returns true even when nothing is applied, as with an unparsable "Expires" or a blank
        /// "JsonNode".
        /// </summary>
        public virtual bool SetToken(string name, string value)
        {
            switch (name)
            {
                case "Token":
                    Token = value;
                    break;
                case "RefreshToken":
                    RefreshToken = value;
                    break;
                case "Expires":
                    {
                        if (int.TryParse(value, out int result))
                        {
                            DateTimeOffset d = DateTimeOffset.UtcNow;
                            // Example: the value "3600" sets ExpirationTime to the current UTC
                            // time plus one hour, and a negative number sets a time in the past.
                            ExpirationTime = d.AddSeconds(result);
                        }

                        break;
                    }
                case "ApiKey":
                    ApiKey = value;
                    break;
                case "ApiSecret":
                    ApiSecret = value;
                    break;
                case "ClientId":
                    ClientId = value;
                    break;
                case "ClientSecret":
                    ClientSecret = value;
                    break;
                case "ApiIpAddress":
                    ApiIpAddress = value;
                    break;
                case "SubscriberId":
                    SubscriberId = value;
                    break;
                case "AuxiliaryInt1":
                    AuxiliaryInt1 = value;
                    break;
                case "AuxiliaryString1":
                    AuxiliaryString1 = value;
                    break;
                // Blank text leaves the existing node in place. Non-blank text that is not valid
                // JSON makes JToken.Parse throw.
                case "JsonNode":
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        JsonNode = JToken.Parse(value);
                    }
                    break;
                default:
                    Log.Debug($"Unknown assignment {value} in {name}");
                    return false;
            }

            return true;
        }

        /// <summary>
        /// MemberwiseClone copies references, so the copy shares the same JsonNode instance, and a
        /// change made inside it shows in both objects.
        /// </summary>
        public Settings CreateShallowCopy()
        {
            return (Settings)MemberwiseClone();
        }
    }
}
