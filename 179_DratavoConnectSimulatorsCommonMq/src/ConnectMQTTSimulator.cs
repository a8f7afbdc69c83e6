/*
 * Base for Connect-protocol device simulators over MQTT: it builds per-device topics under fixed
 * prefixes, optionally prefixed by the tenant id, and produces the JSON connection-state messages
 * that MQTTHandler publishes. Connected and disconnected state share one topic, so each retained
 * state message replaces the previous one. Alerts are built here and passed to ProcessAlert.
 */
using Serilog;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Mqtt;

public abstract class ConnectMQTTSimulator : MQTTSimulator
{
    #region Constants

    protected const int MaxCycles = 4;

    protected const string ClientStateTopic = "SOTICONNECT/clients/status/json";

    protected const string RequestTopic = "SOTICONNECT/clients/request/json";

    protected const string ResponseTopic = "SOTICONNECT/clients/response/json";

    protected const string AlertsTopic = "SOTICONNECT/clients/alerts/json";

    protected const string ObservationTopic = "SOTICONNECT/clients/observations/json";

    protected const string ConnectedMessageId = "Connected";

    protected const string DisconnectedMessageId = "Disconnected";

    #endregion Constants

    #region Data members

    protected static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    public static Random rand = new();

    protected System.Timers.Timer cycleTimer;

    protected int cycleCounter;

    protected System.Timers.Timer alertsTimer;

    protected JsonNode deviceToken;

    #endregion Data members

    #region Constructors

    public ConnectMQTTSimulator(string name) : base(name) { }
    public ConnectMQTTSimulator(string deviceId, string name) : base(deviceId, name) { }

    #endregion Constructors

    #region Methods

    #region Public

    /// <summary>
    /// Example: deviceId d1 with TenantId t gives t/SOTICONNECT/clients/request/json/d1; with a
    /// blank TenantId the prefix is left out.
    /// </summary>
    public override string GetSubscribeTopic() => GetTopicWithTenantIdCheck($"{RequestTopic}/{deviceId}");

    public override string GetConnectedTopic() => GetTopicWithTenantIdCheck($"{ClientStateTopic}/{deviceId}");

    public override string GetDisconnectedTopic() => GetConnectedTopic();

    /// <summary>
    /// isLwt true yields Id Disconnected with no Resource, since WhenWritingNull drops the null;
    /// false yields Connected carrying deviceToken. GetTransactionId is called each time, and
    /// CreateClient builds the will payload once.
    /// </summary>
    public override string GetConnectionStateMessage(bool isLwt)
    {
        var msg = new ConnectMessage
        {
            Id = isLwt ? DisconnectedMessageId : ConnectedMessageId,
            From = deviceId,
            TransactionId = GetTransactionId(),
            Resource = isLwt ? null : deviceToken
        };
        return JsonSerializer.Serialize(msg, new JsonSerializerOptions { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull });
    }

    /// <summary>
    /// Resource is a JsonNode, so the description string converts implicitly to a JSON string
    /// value.
    /// </summary>
    protected override Message Error(string description) => new ConnectMessage { Id = "Error", From = deviceId, Resource = description };

    protected override Message Success(string description) => new ConnectMessage { Id = "Success", From = deviceId, Resource = description };

    /// <summary>
    /// Throws if either timer was never assigned; MQTTHandler.StopAsync calls this before
    /// unsubscribing.
    /// </summary>
    public override void Close()
    {
        alertsTimer.Dispose();
        cycleTimer.Dispose();
    }

    /// <summary>
    /// Each timer tick raises the same priority-2 Error alert.
    /// </summary>
    protected internal void AlertsTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        ProcessAlert(new ConnectAlert
        {
            Id = "Internal Error",
            Description = "Internal Error",
            Type = "Error",
            Priority = 2,
            Timestamp = DateTime.Now
        });
    }

    /// <summary>
    /// Info alerts use priority 4, against 2 for the timer's Error alerts.
    /// </summary>
    public void PublishAlert(string alertId, string alertDescription)
    {
        var alert = new ConnectAlert
        {
            Id = alertId,
            Description = alertDescription,
            Type = "Info",
            Priority = 4,
            Timestamp = DateTime.Now
        };
        ProcessAlert(alert);
    }
    #endregion Public

    #region Protected

    /// <summary>
    /// A whitespace-only TenantId counts as absent.
    /// </summary>
    protected string GetTopicWithTenantIdCheck(string topic) => !string.IsNullOrWhiteSpace(MQTTConfig.TenantId) ? $"{MQTTConfig.TenantId}/{topic}" : topic;

    #endregion Protected

    #endregion Methods
}
