namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

/// <summary>
/// Google Cloud Pub/Sub publishing settings (setting "GoogleCloudPubSubConfig"): the service account
/// key (JSON), the project and the topics printer and health events go to.
/// </summary>
public class GoogleCloudPubSubConfig
{
    public bool Enabled { get; set; }

    public string ServiceAccountKeyJson { get; set; }

    public string ProjectId { get; set; }

    public string PrinterEventTopicId { get; set; }

    public string HealthEventTopicId { get; set; }
}
