/*
 * Carries SMS settings between the stored settings model and the web API, using the same camelCase
 * names under both Newtonsoft.Json and System.Text.Json.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

using ConfigModel = Dratavo.Connect.ManagementServer.DataStructures.Settings.SMSConfig;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings;

public class SMSConfigView
{
    public SMSConfigView()
    {
    }

    /// <summary>
    /// Copies both fields from the model; there is no method here that maps back to the model.
    /// </summary>
    public SMSConfigView(ConfigModel smsConfig)
    {
        Enabled = smsConfig.Enabled;
        SmsLimitEmailRecipient = smsConfig.SmsLimitEmailRecipient;
    }

    [JsonProperty("enabled"), JsonPropertyName("enabled")]
    public bool Enabled { get; set; }

    [JsonProperty("smsLimitEmailRecipient"), JsonPropertyName("smsLimitEmailRecipient")]
    public string? SmsLimitEmailRecipient { get; set; }
}
