/*
 * Holds OAuth-style credentials and endpoint data: a token, refresh token and expiry time, an API
 * key, secret and IP address, and a map of nested settings keyed by string identifiers.
 * GenerateSettings fills that map with two fixed entries. The first entry gets only an IP address.
 * The second gets a key and secret, with its token left null.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer
{
    public class OauthSettings
    {
        public string? Token { get; set; }

        public string? RefreshToken { get; set; }

        public DateTimeOffset ExpirationTime { get; set; }

        public string? ApiKey { get; set; }

        public string? ApiSecret { get; set; }

        public string? ApiIpAddress { get; set; }

        public Dictionary<string, OauthSettings>? ProtocolOauthSettings { get; set; }

        public void GenerateSettings()
        {
            // A new dictionary replaces any existing one, so every call resets the map to just
            // these two entries and drops earlier contents.
            ProtocolOauthSettings = new Dictionary<string, OauthSettings>();
            ProtocolOauthSettings.Add("10C024BF-C6CC-45B0-9F6F-0AF9C22AE1B7", new OauthSettings());
            ProtocolOauthSettings["10C024BF-C6CC-45B0-9F6F-0AF9C22AE1B7"].ApiIpAddress = "203.0.113.71";
            ProtocolOauthSettings.Add("8609D5AD-FFA1-4A4D-A5B9-B4130D2EC112", new OauthSettings());
            ProtocolOauthSettings["8609D5AD-FFA1-4A4D-A5B9-B4130D2EC112"].ApiKey = "<API_KEY>";
            ProtocolOauthSettings["8609D5AD-FFA1-4A4D-A5B9-B4130D2EC112"].ApiSecret = "<API_SECRET>";
            ProtocolOauthSettings["8609D5AD-FFA1-4A4D-A5B9-B4130D2EC112"].Token = null;
        }
    }
}
