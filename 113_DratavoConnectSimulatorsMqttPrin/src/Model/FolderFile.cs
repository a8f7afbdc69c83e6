/*
 * Describes one entry of a simulated printer's file listing as JSON. Hidden, Directory, System and
 * Temporary start false, while Normal, Offline and ReadOnly start true, so a new entry reads as a
 * normal read-only file.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Mqtt.Printers.Model;

public class FolderFile {
    [JsonPropertyName( "Hidden" )]
    public bool Hidden {
        get;
        set;
    }

    [JsonPropertyName( "Directory" )]
    public bool Directory {
        get;
        set;
    }

    [JsonPropertyName( "System" )]
    public bool System {
        get;
        set;
    }

    [JsonPropertyName( "Temporary" )]
    public bool Temporary {
        get;
        set;
    }

    /// <summary>
    /// The default path has no extension; the extension is kept separately in Type.
    /// </summary>
    [JsonPropertyName( "Path" )]
    public string Path {
        get;
        set;
    } = "/home/MQTT-Printer-Files/file";

    /// <summary>
    /// Defaults to an extension that includes its leading dot.
    /// </summary>
    [JsonPropertyName( "Type" )]
    public string Type {
        get;
        set;
    } = ".jpeg";

    [JsonPropertyName( "Size" )]
    public double Size {
        get;
        set;
    } = 400;

    [JsonPropertyName( "Normal" )]
    public bool Normal {
        get;
        set;
    } = true;

    [JsonPropertyName( "Offline" )]
    public bool Offline {
        get;
        set;
    } = true;

    [JsonPropertyName( "ReadOnly" )]
    public bool ReadOnly {
        get;
        set;
    } = true;
}
