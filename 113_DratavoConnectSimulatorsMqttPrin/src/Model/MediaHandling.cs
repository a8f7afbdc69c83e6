/*
 * Holds label media geometry and sensing for a simulated printer as JSON. The defaults are a 100
 * by 4.09 label, gap sensing and a rotation of 180, and the code does not fix any units.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Mqtt.Printers.Model;

public class MediaHandling {
    [JsonPropertyName( "LabelLength" )]
    public double LabelLength {
        get;
        set;
    } = 100;

    [JsonPropertyName( "LabelWidth" )]
    public double LabelWidth {
        get;
        set;
    } = 4.09;

    [JsonPropertyName( "SensorType" )]
    public string SensorType {
        get;
        set;
    } = "Gap";

    [JsonPropertyName( "LabelRotation" )]
    public int LabelRotation {
        get;
        set;
    } = 180;
}
