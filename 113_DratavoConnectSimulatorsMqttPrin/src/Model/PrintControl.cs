/*
 * Holds print settings for a simulated printer as JSON. It starts in direct thermal mode with
 * tear-off handling, darkness 70, speed 4 and 200 DPI emulation, and the row and column offsets
 * start at zero.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Mqtt.Printers.Model;

public class PrintControl {
    [JsonPropertyName( "RowOffset" )]
    public double RowOffset {
        get;
        set;
    }

    [JsonPropertyName( "ColumnOffset" )]
    public double ColumnOffset {
        get;
        set;
    }

    [JsonPropertyName( "PrintMode" )]
    public string PrintMode {
        get;
        set;
    } = "Direct Thermal";

    /// <summary>
    /// A plain string, separate from the MediaHandling object that Settings holds.
    /// </summary>
    [JsonPropertyName( "MediaHandling" )]
    public string MediaHandling {
        get;
        set;
    } = "Tear Off";

    [JsonPropertyName( "Darkness" )]
    public int Darkness {
        get;
        set;
    } = 70;

    [JsonPropertyName( "PrintSpeed" )]
    public double PrintSpeed {
        get;
        set;
    } = 4;

    [JsonPropertyName( "DpiEmulation" )]
    public int DpiEmulation {
        get;
        set;
    } = 200;
}
