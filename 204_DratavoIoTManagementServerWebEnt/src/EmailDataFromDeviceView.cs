/*
 * Carries a file name, an id, recipient addresses as an array, and the subject and body text of an
 * email. Each field is bound under the same camelCase name by Newtonsoft.Json and
 * System.Text.Json.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities;

public class EmailDataFromDeviceView
{
    [JsonProperty("fileName")]
    [JsonPropertyName("fileName")]
    public string FileName { get; set; }

    [JsonProperty("id")]
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonProperty("emailRecipients")]
    [JsonPropertyName("emailRecipients")]
    public string[] EmailRecipients { get; set; }

    [JsonProperty("emailSubject")]
    [JsonPropertyName("emailSubject")]
    public string EmailSubject { get; set; }

    [JsonProperty("emailBody")]
    [JsonPropertyName("emailBody")]
    public string EmailBody { get; set; }
}
