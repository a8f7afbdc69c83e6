using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice;

/// <summary>
/// Periodic and alarm settings. Every int defaults to 1 and PhoneNumber defaults to null.
/// </summary>
public class Sos
{
    /// <summary>
    /// periodicAlarms.
    /// </summary>
    [JsonPropertyName("periodicAlarms")]
    public int PeriodicAlarms { get; set; } = 1;
    
    /// <summary>
    /// periodicCounter.
    /// </summary>
    [JsonPropertyName("periodicCounter")]
    public int PeriodicCounter { get; set; } = 1;
    
    /// <summary>
    /// periodicCutterSetting.
    /// </summary>
    [JsonPropertyName("periodicCutterSetting")]
    public int PeriodicCutterSetting { get; set; } = 1;

    /// <summary>
    /// periodicDay.
    /// </summary>
    [JsonPropertyName("periodicDay")]
    public int PeriodicDay { get; set; } = 1;
    
    /// <summary>
    /// periodicTime1.
    /// </summary>
    [JsonPropertyName("periodicTime1")]
    public DateTimeOffset PeriodicTime1 { get; set; } = DateTime.Now;
    
    /// <summary>
    /// periodicTime2.
    /// </summary>
    [JsonPropertyName("periodicTime2")]
    public DateTimeOffset PeriodicTime2 { get; set; } = DateTime.Now;
    
    /// <summary>
    /// periodicTime3.
    /// </summary>
    [JsonPropertyName("periodicTime3")]
    public DateTimeOffset PeriodicTime3 { get; set; } = DateTime.Now;
    
    /// <summary>
    /// mode.
    /// </summary>
    [JsonPropertyName("mode")]
    public int Mode { get; set; } = 1;
    
    /// <summary>
    /// mqttProtocol.
    /// </summary>
    [JsonPropertyName("mqttProtocol")]
    public int MqttProtocol { get; set; } = 1;

    /// <summary>
    /// qrVertical.
    /// </summary>
    [JsonPropertyName("qrVertical")]
    public int QrVertical { get; set; } = 1;
    
    /// <summary>
    /// qrHorizontal.
    /// </summary>
    [JsonPropertyName("qrHorizontal")]
    public int QrHorizontal { get; set; } = 1;

    /// <summary>
    /// phoneNumber.
    /// </summary>
    [JsonPropertyName("phoneNumber")]
    public string PhoneNumber { get; set; }
    
    /// <summary>
    /// periodicWorkday.
    /// </summary>
    [JsonPropertyName("periodicWorkday")]
    public int PeriodicWorkday { get; set; } = 1;
}
