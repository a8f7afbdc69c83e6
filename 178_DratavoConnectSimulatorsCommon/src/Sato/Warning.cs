using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato;

/// <summary>
/// Represents a warning in the system.
/// </summary>
public class Warning
{
    /// <summary>
    /// All flags default to false, so a new Warning reports no warnings.
    /// </summary>
    [JsonPropertyName("cleanHead")]
    public bool CleanHead { get; set; }

    [JsonPropertyName("changePlaten")]
    public bool ChangePlaten { get; set; }

    [JsonPropertyName("paperNearEnd")]
    public bool PaperNearEnd { get; set; }

    [JsonPropertyName("changeBattery1")]
    public bool ChangeBattery1 { get; set; }

    [JsonPropertyName("receiveBufferNearFull")]
    public bool ReceiveBufferNearFull { get; set; }

    [JsonPropertyName("changeTPH")]
    public bool ChangeTPH { get; set; }

    [JsonPropertyName("ipError")]
    public bool IpError { get; set; }

    [JsonPropertyName("unknownHead")]
    public bool UnknownHead { get; set; }

    [JsonPropertyName("headError")]
    public bool HeadError { get; set; }

    [JsonPropertyName("changeCutter")]
    public bool ChangeCutter { get; set; }

    [JsonPropertyName("commandError")]
    public bool CommandError { get; set; }

    [JsonPropertyName("changeBattery2")]
    public bool ChangeBattery2 { get; set; }

    [JsonPropertyName("calendarError")]
    public bool CalendarError {get; set; }

    /// <summary>
    /// Separate from SettingsDetails.RibbonNearEnd, which defaults to true; the two are not linked.
    /// </summary>
    [JsonPropertyName("ribbonNearEnd")]
    public bool RibbonNearEnd {get; set; }
}
