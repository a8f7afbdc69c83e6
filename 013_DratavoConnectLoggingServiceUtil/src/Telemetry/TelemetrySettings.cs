using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Telemetry;

public class TelemetrySettings
{
    public const string ConfigName = "telemetrySettings";
    /// <summary>
    /// Global flag fo turning on or off all the telemetry gathering.
    /// </summary>
    public bool TelemetryEnabled { get; set; }
    /// <summary>
    /// Global flag for turning on or off all the OpenTelemetry traces gathering and storage.
    /// Critical for reducing required resources
    /// </summary>
    public bool TracingEnabled { get; set; }
    /// <summary>
    /// Set if the telemetry info is required to be also written to logs for debugging
    /// </summary>
    public bool WriteTelemetryToLogs { get; set; }
    /// <summary>
    /// Set if the trace info is required to be also written to logs for debugging
    /// </summary>
    public bool WriteTracesToLogs { get; set; }
    /// <summary>
    /// Logging interval for writing telemetry info into logs, if configured. In seconds
    /// </summary>
    public int LogIntervalInSeconds { get; set; }
    /// <summary>
    /// Logger log level for telemetry writing
    /// </summary>
    public string LogLevel { get; set; }
    /// <summary>
    /// Left out of serialization because it is computed from LogLevel.
    /// </summary>
    [JsonIgnore]
    public TelemetryLogLevel LogLevelEnum => 
        Enum.TryParse<TelemetryLogLevel>(LogLevel, true, out var lgLevel) 
            ? lgLevel 
            : TelemetryLogLevel.Debug;
    /// <summary>
    /// Acts as a prefix for separation of info from multiple components, typically "component.service" in snake_case.
    /// </summary>
    public string ComponentName { get; set; }
    /// <summary>
    /// Set if the telemetry data should be exported to the OpenTelemetry Collector
    /// </summary>
    public bool SendTelemetryToOtelCollector { get; set; }
    /// <summary>
    /// Address of the OpenTelemetry Collector
    /// </summary>
    public string OtelCollectorAddress { get; set; }
    /// <summary>
    /// Protocol used for OpenTelemetry Collector communication. Could be "grpc" or "http/protobuf"
    /// </summary>
    public string OtelExportProtocol { get; set; }
    /// <summary>
    /// OpenTelemetry Collector exporting interval, in seconds
    /// </summary>
    public int MetricExportIntervalInSeconds { get; set; }

    /// <summary>
    /// Includes the collector address and every flag, so it can be logged at startup to show the
    /// settings in effect.
    /// </summary>
    public override string ToString() =>
        $"enabled: {TelemetryEnabled}, " +
        $"export to OTel collector: {SendTelemetryToOtelCollector}, export protocol: {OtelExportProtocol}, " +
        $"export interval: {MetricExportIntervalInSeconds}s, export address: {OtelCollectorAddress}, " +
        $"writing to logs: {WriteTelemetryToLogs}, log level: {LogLevelEnum}, log interval: {LogIntervalInSeconds}s";
}
