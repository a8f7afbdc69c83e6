/*
 * Groups failed-login lockout settings and local password-reset settings as independent JSON-bound
 * properties. Nothing here validates or links them, so each count or timeout stays zero and each
 * string stays null until set, whatever its matching enable flag says.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.DataStructures.Settings;

public class AccessControlPolicyConfig
{
    [JsonPropertyName("enableFailedLoginLockout")]
    public bool EnableFailedLoginLockout { get; set; }

    [JsonPropertyName("failedLoginAttemptsAllowed")]
    public int FailedLoginAttemptsAllowed { get; set; }

    [JsonPropertyName("enableAutoResetLockout")]
    public bool EnableAutoResetLockout { get; set; }

    /// <summary>
    /// A plain int with no lower bound enforced here, so zero or negative minute counts pass
    /// through as given.
    /// </summary>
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
}
