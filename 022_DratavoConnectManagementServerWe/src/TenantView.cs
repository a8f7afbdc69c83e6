/*
 * Minimal JSON view that holds only a connect instance id, set by its single constructor; the
 * class has no parameterless constructor.
 */
#nullable disable
namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class TenantView
    {
        public TenantView(string connectInstanceId)
        {
            ConnectInstanceId = connectInstanceId;
        }

        [Newtonsoft.Json.JsonProperty("connectInstanceId")]
        [System.Text.Json.Serialization.JsonPropertyName("connectInstanceId")]
        public string ConnectInstanceId { get; set; }
    }
}
