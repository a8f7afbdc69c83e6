/*
 * Holds a file name, an integer id and an email's recipients, subject and body, with identical
 * JSON keys for Newtonsoft and System.Text.Json. Recipients arrive as a string array, and nothing
 * here checks any of the values.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
namespace Dratavo.Connect.ManagementServer.WebEntities
{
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
}
