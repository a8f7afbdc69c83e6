/*
 * Describes a simulated battery that serializes to JSON under its own property names and starts
 * with a full charge and a Charging status.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Mqtt.Printers.Model;

public class Battery {
    [JsonPropertyName( "Temperature" )]
    public int Temperature {
        get;
        set;
    } = 25;

    [JsonPropertyName( "Voltage" )]
    public double Voltage {
        get;
        set;
    } = 9.2;

    [JsonPropertyName( "StateOfCharge" )]
    public int StateOfCharge {
        get;
        set;
    } = 100;

    [JsonPropertyName( "Status" )]
    public string Status {
        get;
        set;
    } = "Charging";

    /// <summary>
    /// Set per instance, so each new Battery carries a fresh GUID string unless deserialization or
    /// other code replaces it.
    /// </summary>
    [JsonPropertyName( "SerialNumber" )]
    public string SerialNumber {
        get;
        set;
    } = Guid.NewGuid().ToString();

    [JsonPropertyName( "Model" )]
    public string Model {
        get;
        set;
    } = "Super 3.14159265359";
}
