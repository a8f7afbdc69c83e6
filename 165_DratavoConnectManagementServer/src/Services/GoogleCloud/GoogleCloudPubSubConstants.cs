namespace Dratavo.Connect.ManagementServer.Services.GoogleCloud;

/// <summary>
/// Constants used across Google Cloud PubSub services for event types, argument IDs, and event handling.
/// </summary>
public static class GoogleCloudPubSubConstants
{
    /// <summary>
    /// Event type values sent with each publish; health-event is the only type the robot IoT
    /// overload accepts.
    /// </summary>
    public const string PrintEventType = "print-event";
    public const string HealthEventType = "health-event";

    /// <summary>
    /// Keys of the action argument dictionary used when publishing events.
    /// </summary>
    public const string EventTypeArgId = "EventType";
    public const string ServiceNameArgId = "ServiceName";
    public const string CustomerNameArgId = "CustomerName";
    public const string LocationArgId = "Location";
}

/// <summary>
/// Values are fixed because they identify evaluators by code.
/// </summary>
public enum GoogleCloudPubSubPropertyEvaluatorCode
{
    /// <summary>
    /// Evaluator returns the current UTC timestamp formatted in Google Cloud Pub/Sub-compatible format.
    /// </summary>
    GetDateTimeUtc = 0,
    /// <summary>
    /// Evaluator that requests the overall connection status ('Connected', 'Disconnected', 'Unknown') for a device.
    /// </summary>
    GetDeviceConnectionStatusSimplified = 1
}
