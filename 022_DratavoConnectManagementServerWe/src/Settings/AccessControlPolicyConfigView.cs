/*
 * Exposes the account lockout and local password reset settings as a JSON view. One constructor
 * copies each of the nine settings from an AccessControlPolicyConfig. The empty one lets either
 * serializer build the object from incoming JSON before its setters run.
 */
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings
{
    public class AccessControlPolicyConfigView
    {
        /// <summary>
        /// Needed by deserializers, which create the object first and then fill each property from
        /// the matching camelCase key.
        /// </summary>
        public AccessControlPolicyConfigView()
        {
        }

        /// <summary>
        /// Copies values field by field with no checks, and a null config throws on the first read.
        /// Adding a setting means adding both a property here and a line below.
        /// </summary>
        public AccessControlPolicyConfigView(AccessControlPolicyConfig config)
        {
            EnableFailedLoginLockout = config.EnableFailedLoginLockout;
            FailedLoginAttemptsAllowed = config.FailedLoginAttemptsAllowed;
            EnableAutoResetLockout = config.EnableAutoResetLockout;
            AutoResetLockoutAfterMinutes = config.AutoResetLockoutAfterMinutes;
            EnableLocalPasswordReset = config.EnableLocalPasswordReset;
            LocalPasswordResetTokenTimeoutMinutes = config.LocalPasswordResetTokenTimeoutMinutes;
            LocalPasswordResetLinkHost = config.LocalPasswordResetLinkHost;
            LocalPasswordResetLinkEmailSubject = config.LocalPasswordResetLinkEmailSubject;
            LocalPasswordResetLinkEmailTemplate = config.LocalPasswordResetLinkEmailTemplate;
        }

        [JsonProperty("enableFailedLoginLockout")]
        [JsonPropertyName("enableFailedLoginLockout")]
        public bool EnableFailedLoginLockout { get; set; }

        /// <summary>
        /// A plain int with no range check here; whatever the config holds is passed through
        /// unchanged.
        /// </summary>
        [JsonProperty("failedLoginAttemptsAllowed")]
        [JsonPropertyName("failedLoginAttemptsAllowed")]
        public int FailedLoginAttemptsAllowed { get; set; }

        [JsonProperty("enableAutoResetLockout")]
        [JsonPropertyName("enableAutoResetLockout")]
        public bool EnableAutoResetLockout { get; set; }

        /// <summary>
        /// Minutes as a whole number, copied as stored; this view does not convert it to another
        /// unit.
        /// </summary>
        [JsonProperty("autoResetLockoutAfterMinutes")]
        [JsonPropertyName("autoResetLockoutAfterMinutes")]
        public int AutoResetLockoutAfterMinutes { get; set; }

        [JsonProperty("enableLocalPasswordReset")]
        [JsonPropertyName("enableLocalPasswordReset")]
        public bool EnableLocalPasswordReset { get; set; }

        [JsonProperty("localPasswordResetTokenTimeoutMinutes")]
        [JsonPropertyName("localPasswordResetTokenTimeoutMinutes")]
        public int LocalPasswordResetTokenTimeoutMinutes { get; set; }

        [JsonProperty("localPasswordResetLinkHost")]
        [JsonPropertyName("localPasswordResetLinkHost")]
        public string LocalPasswordResetLinkHost { get; set; }

        [JsonProperty("localPasswordResetLinkEmailSubject")]
        [JsonPropertyName("localPasswordResetLinkEmailSubject")]
        public string LocalPasswordResetLinkEmailSubject { get; set; }

        [JsonProperty("localPasswordResetLinkEmailTemplate")]
        [JsonPropertyName("localPasswordResetLinkEmailTemplate")]
        public string LocalPasswordResetLinkEmailTemplate { get; set; }
    }
}
