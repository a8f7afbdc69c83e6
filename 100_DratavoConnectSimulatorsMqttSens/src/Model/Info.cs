/*
 * Describes the JSON shape of a simulated sensor's identity and its latest readings. Info takes
 * the device id and model from its caller and draws a fresh random MAC address for each instance.
 * Manufacturer and Version start from fixed strings. LastReadings starts with fixed default values
 * that hold until they are overwritten.
 */
using System.Text.Json.Serialization;
using Dratavo.Connect.Simulators.Mqtt.Sensors.Helpers;

namespace Dratavo.Connect.Simulators.Mqtt.Sensors.Model;

public class Info
{
    public Info(string id, string model)
    {
        Model = model;
        // A new MAC is made on every construction, so two Info objects built with the same id
        // still get different MacAddress values.
        MacAddress = NetworkAddressHelper.GetRandomMacAddress();
        DeviceId = id;
    }

    /// <summary>
    /// The JSON names match the property names exactly, so serialized keys keep this casing
    /// whatever naming policy the serializer options use.
    /// </summary>
    [JsonPropertyName("DeviceId")]
    public string DeviceId { get; set; }

    [JsonPropertyName("Model")]
    public string Model { get; set; }

    [JsonPropertyName("Manufacturer")]
    public string Manufacturer { get; set; } = "DRATAVO RIL Inc.";

    [JsonPropertyName("MacAddress")]
    public string MacAddress { get; set; }

    [JsonPropertyName("Version")]
    public string Version { get; set; } = "123 ver1.0 4325.34";
}

public class LastReadings
{
    /// <summary>
    /// These starting values are what a reading reports before anything assigns new ones.
    /// </summary>
    [JsonPropertyName("StateOfCharge")]
    public int StateOfCharge { get; set; } = 100;

    [JsonPropertyName("SignalStrength")]
    public int SignalStrength { get; set; } = -60;

    [JsonPropertyName("Temperature")]
    public double Temperature { get; set; } = 25.2;

    [JsonPropertyName("Humidity")]
    public double Humidity { get; set; } = 50.1;
}
