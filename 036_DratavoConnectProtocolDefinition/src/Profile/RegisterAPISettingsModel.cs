/*
 * Maps a JSON settings object for registering with an external API: access and refresh tokens with
 * an expiry, an API key and secret, host address and port, client credentials, certificates with
 * their passwords, a shared-subscription flag and two auxiliary values. It is internal to its
 * assembly and has no logic.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ProtocolDefinitions.Models.Profile
{
    internal class RegisterAPISettingsModel
    {
        [JsonPropertyName("token")]
        public string Token { get; set; }
        [JsonPropertyName("refreshToken")]
        public string RefreshToken { get; set; }
        /// <summary>
        /// Not nullable, so a missing value reads as default(DateTimeOffset).
        /// </summary>
        [JsonPropertyName("expirationTime")]
        public DateTimeOffset ExpirationTime { get; set; }
        [JsonPropertyName("apiKey")]
        public string ApiKey { get; set; }
        [JsonPropertyName("apiSecret")]
        public string ApiSecret { get; set; }
        [JsonPropertyName("apiIpAddress")]
        public string ApiIpAddress { get; set; }
        [JsonPropertyName("clientId")]
        public string ClientId { get; set; }
        [JsonPropertyName("clientSecret")]
        public string ClientSecret { get; set; }
        /// <summary>
        /// A missing port reads as 0.
        /// </summary>
        [JsonPropertyName("port")]
        public int Port { get; set; }
        [JsonPropertyName("certificate")]
        public string Certificate { get; set; }
        [JsonPropertyName("caCertificate")]
        public string CaCertificate { get; set; }
        [JsonPropertyName("certificatePassword")]
        public string CertificatePassword { get; set; }
        [JsonPropertyName("caCertificatePassword")]
        public string CaCertificatePassword { get; set; }
        [JsonPropertyName("enableSharedSub")]
        public bool EnableSharedSub { get; set; }
        [JsonPropertyName("auxiliaryInt1")]
        public int AuxiliaryInt1 { get; set; }
        [JsonPropertyName("auxiliaryString1")]
        public string AuxiliaryString1 { get; set; }
    }
}
