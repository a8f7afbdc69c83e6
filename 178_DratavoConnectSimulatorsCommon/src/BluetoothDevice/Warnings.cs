using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice;

/// <summary>
/// Warning flags. All of them default to false, and only the timestamp has a value set when the
/// object is built.
/// </summary>
public class Warnings
{
    /// <summary>
    /// Head chamber needs to be cleaned.
    /// </summary>
    [JsonPropertyName("cleanHead")]
    public bool CleanHead { get; set; }
    
    /// <summary>
    /// Platen roller needs to be changed.
    /// </summary>
    [JsonPropertyName("changePlaten")]
    public bool ChangePlaten { get; set; }
    
    /// <summary>
    /// Paper is about to run out.
    /// </summary>
    [JsonPropertyName("paperNearEnd")]
    public bool PaperNearEnd { get; set; }
    
    /// <summary>
    /// Backup battery needs to be changed.
    /// </summary>
    [JsonPropertyName("changeBattery1")]
    public bool ChangeBattery1 { get; set; }
    
    /// <summary>
    /// Removable battery needs to be changed.
    /// </summary>
    [JsonPropertyName("changeBattery2")]
    public bool ChangeBattery2 { get; set; }
    
    /// <summary>
    /// Printer receive buffer is about to overflow.
    /// </summary>
    [JsonPropertyName("receiveBufferNearFull")]
    public bool ReceiveBufferNearFull { get; set; }
    
    /// <summary>
    /// Head chamber needs to be changed.
    /// </summary>
    [JsonPropertyName("changeTPH")]
    public bool ChangeTPH { get; set; }

    /// <summary>
    /// IP address problem.
    /// </summary>
    [JsonPropertyName("ipError")]
    public bool IpError { get; set; }
    
    /// <summary>
    /// Wrong type of head chamber.
    /// </summary>
    [JsonPropertyName("unknownHead")]
    public bool UnknownHead { get; set; }
    
    /// <summary>
    /// Head connection error.
    /// </summary>
    [JsonPropertyName("headError")]
    public bool HeadError { get; set; }
    
    /// <summary>
    /// Cutter needs to be changed.
    /// </summary>
    [JsonPropertyName("changeCutter")]
    public bool ChangeCutter { get; set; }
    
    /// <summary>
    /// Command error.
    /// </summary>
    [JsonPropertyName("commandError")]
    public bool CommandError { get; set; }

    /// <summary>
    /// ?? Mark I only
    /// </summary>
    [JsonPropertyName("calendarError")]
    public bool CalendarError { get; set; }
    
    /// <summary>
    /// ?? Mark I only
    /// </summary>
    [JsonPropertyName("ribbonNearEnd")]
    public bool RibbonNearEnd { get; set; }
    
    /// <summary>
    /// Time this data was last updated.
    /// </summary>
    [JsonPropertyName("lastWarningsUpdateDateTime")]
    public DateTime LastWarningsUpdateDateTime { get; set; } = DateTime.Now;
}
