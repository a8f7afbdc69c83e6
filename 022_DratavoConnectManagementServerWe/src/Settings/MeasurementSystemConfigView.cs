/*
 * Wraps the chosen measurement system for web JSON, copying it from the stored config.
 */
using System.Text.Json.Serialization;

using Newtonsoft.Json;

using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings;

public class MeasurementSystemConfigView
{
    public MeasurementSystemConfigView()
    {
    }

    public MeasurementSystemConfigView(MeasurementSystemConfig measurementSystemConfig)
    {
        MeasurementSystem = measurementSystemConfig.MeasurementSystem;
    }

    /// <summary>
    /// The parameterless constructor leaves this at the enum's default, its zero value, until it is
    /// set or deserialized.
    /// </summary>
    [JsonProperty("measurementSystem")]
    [JsonPropertyName("measurementSystem")]
    public MeasurementSystem MeasurementSystem { get; set; }
}
