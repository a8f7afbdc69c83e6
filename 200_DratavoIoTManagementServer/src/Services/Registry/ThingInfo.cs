using System.Text.Json.Serialization;
using Dratavo.IoT.ManagementServer.WebEntities.Applications;

namespace Dratavo.IoT.ManagementServer.Services.Registry
{
    /// <summary>
    /// Class that ThingInfo and authentication info as returned from Device Registry things/info endpoint.
    /// </summary>
    public class ThingInfo
    {
        /// <summary>
        /// Gets or sets Device UID. UID of this device for which authentication information is returned.
        /// </summary>
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }

        /// <summary>
        /// Gets or sets Device Type.
        /// </summary>
        [JsonPropertyName("type")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets Device ID. ThingInfo ID unless the device is a cloud device.
        /// </summary>
        [JsonPropertyName("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets Device MAC Address. ThingInfo MAC as per the ThingInfo definition.
        /// </summary>
        [JsonPropertyName("macAddress")]
        public string MacAddress { get; set; }

        /// <summary>
        /// Gets or sets Device IP Address. ThingInfo IP as per the ThingInfo definition.
        /// </summary>
        [JsonPropertyName("ipAddress")]
        public string IpAddress { get; set; }

        /// <summary>
        /// Gets or sets Device IPv6 Address. ThingInfo IP as per the ThingInfo definition.
        /// </summary>
        [JsonPropertyName("ipv6")]
        public string Ipv6 { get; set; }

        /// <summary>
        /// Gets or sets Device hostname. ThingInfo hostname as per the ThingInfo definition.
        /// </summary>
        [JsonPropertyName("hostname")]
        public string Hostname { get; set; }

        /// <summary>
        /// Gets or sets Device description. ThingInfo description as per the ThingInfo definition.
        /// </summary>
        [JsonPropertyName("description")]
        public string Description { get; set; }


        /// <summary>
        /// The API key.
        /// </summary>
        [JsonPropertyName("apiKey")]
        public string ApiKey { get; set; }


        /// <summary>
        /// The API secret.
        /// </summary>
        [JsonPropertyName("apiSecret")]
        public string ApiSecret { get; set; }

        /// <summary>
        /// Application ClientId.
        /// </summary>
        [JsonPropertyName("clientId")]
        public string ClientId { get; set; }

        /// <summary>
        /// Application ClientSecret.
        /// </summary>
        [JsonPropertyName("clientSecret")]
        public string ClientSecret { get; set; }

        /// <summary>
        /// The TMS authorization method to use when authorizing against the device. Can be oauth2 or basic.
        /// </summary>
        [JsonPropertyName("authorizationMethod")]
        public string AuthorizationMethod { get; set; }

        /// <summary>
        /// Gets or sets the authorization URL.
        /// </summary>
        [JsonPropertyName("authorizationUrl")]
        public string AuthorizationUrl { get; set; }

        /// <summary>
        /// Gets or sets the access token URL.
        /// </summary>
        [JsonPropertyName("accessTokenUrl")]
        public string AccessTokenUrl { get; set; }

        /// <summary>
        /// Gets or sets the refresh token URL.
        /// </summary>
        [JsonPropertyName("refreshTokenUrl")]
        public string RefreshTokenUrl { get; set; }

        /// <summary>
        /// Gets or sets whether the device is using an expired client certificate or not.
        /// </summary>
        [JsonPropertyName("isCertExpired")]
        public bool IsCertExpired { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            // Credentials such as ApiSecret and ClientSecret are left out because this string is
            // written to the debug log.
            return $"hostname:{Hostname} ip:{IpAddress} mac:{MacAddress}";
        }
    }
}
