/*
 * Carries a simulated printer's identity and capacity figures for JSON. The three-argument
 * constructor derives the name from the model and id and draws random MAC and Bluetooth addresses.
 * The parameterless one leaves those fields null, as when System.Text.Json builds an instance
 * before filling it.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dratavo.Connect.Simulators.Mqtt.Printers.Helpers;

namespace Dratavo.Connect.Simulators.Mqtt.Printers.Model;

public class Info {
    public Info( string id, string model, string version ) {
        // Model "X1" with id "7" gives "Printer-X1-7".
        Name = $"Printer-{model}-{id}";
        Model = model;
        // Each GetRandomMacAddress call draws fresh random bytes, so the MAC and Bluetooth
        // addresses are independent of the id and of each other.
        MacAddress = NetworkAddressHelper.GetRandomMacAddress();
        DeviceId = id;
        Version = version;
        BluetoothAddress = NetworkAddressHelper.GetRandomMacAddress();
    }

    public Info() {
    }

    [JsonPropertyName( "DeviceId" )]
    public string DeviceId {
        get;
        set;
    }

    [JsonPropertyName( "Name" )]
    public string Name {
        get;
        set;
    }

    /// <summary>
    /// Set by the initializer under both constructors, so every Info starts with its own GUID.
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
    }

    [JsonPropertyName( "MacAddress" )]
    public string MacAddress {
        get;
        set;
    }

    [JsonPropertyName( "Manufacturer" )]
    public string Manufacturer {
        get;
        set;
    } = "Northwind Label Works Ltd.";

    [JsonPropertyName( "Version" )]
    public string Version {
        get;
        set;
    } = "1.0";

    [JsonPropertyName( "LabelCounter" )]
    public int LabelCounter {
        get;
        set;
    } = 1000;

    /// <summary>
    /// Stored as int, so memory and storage byte counts above 2,147,483,647 (about 2.1 GB) cannot
    /// be represented.
    /// </summary>
    [JsonPropertyName( "TotalMemory" )]
    public int TotalMemory {
        get;
        set;
    } = 128000000; // 128MB in bytes

    [JsonPropertyName( "AvailableMemory" )]
    public int AvailableMemory {
        get;
        set;
    } = 30000000; // 30MB in bytes

    [JsonPropertyName( "TotalStorage" )]
    public int TotalStorage {
        get;
        set;
    } = 256000000; // 256MB in bytes

    [JsonPropertyName( "AvailableStorage" )]
    public int AvailableStorage {
        get;
        set;
    } = 64000000; // 64MB in bytes

    [JsonPropertyName( "PrintResolution" )]
    public int PrintResolution {
        get;
        set;
    } = 300;

    [JsonPropertyName( "MediaLoaded" )]
    public bool MediaLoaded {
        get;
        set;
    } = true;

    [JsonPropertyName( "BluetoothAddress" )]
    public string BluetoothAddress {
        get;
        set;
    }

    [JsonPropertyName( "AvailableFonts" )]
    public List<string> AvailableFonts {
        get;
        // Each instance gets its own list holding one font.
        set;
    } = ["Arial"];

    [JsonPropertyName( "SignalStrength" )]
    public int SignalStrength {
        get;
        set;
    } = -60;

    [JsonPropertyName( "Connected" )]
    public bool Connected {
        get;
        set;
    } = true;
}
