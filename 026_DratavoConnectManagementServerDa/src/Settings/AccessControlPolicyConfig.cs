/*
 * Holds the access control policy settings as a plain object that System.Text.Json maps to and
 * from the camelCase keys given by the JsonPropertyName attributes. Any key absent from the JSON
 * leaves its property at the default: false, zero or null.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

public class AccessControlPolicyConfig
{
    [JsonPropertyName("enableFailedLoginLockout")]
    public bool EnableFailedLoginLockout { get; set; }

    [JsonPropertyName("failedLoginAttemptsAllowed")]
    public int FailedLoginAttemptsAllowed { get; set; }

    [JsonPropertyName("enableAutoResetLockout")]
    public bool EnableAutoResetLockout { get; set; }

    [JsonPropertyName("autoResetLockoutAfterMinutes")]
    public int AutoResetLockoutAfterMinutes { get; set; }

    [JsonPropertyName("enableLocalPasswordReset")]
    public bool EnableLocalPasswordReset { get; set; }

    [JsonPropertyName("localPasswordResetTokenTimeoutMinutes")]
    public int LocalPasswordResetTokenTimeoutMinutes { get; set; }

    [JsonPropertyName("localPasswordResetLinkHost")]
    public string LocalPasswordResetLinkHost { get; set; }

    [JsonPropertyName("localPasswordResetLinkEmailSubject")]
    public string LocalPasswordResetLinkEmailSubject { get; set; }

    [JsonPropertyName("localPasswordResetLinkEmailTemplate")]
    public string LocalPasswordResetLinkEmailTemplate { get; set; }

    /// <summary>
    /// Same text as ConnectSettings.AccessControlPolicyConfigName, so either constant names this
    /// setting's stored record.
    /// </summary>
    public const string DbSettingName = "AccessControlPolicyConfig";
}
