#pragma warning disable CS8618

namespace Dratavo.Connect.Simulators.Common.GenericSim
{
    using System;
    using System.Collections.Generic;
    using System.Text.Json;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Represents network configuration settings including mode, IP address, subnet mask, gateway,
    /// DNS, and MAC address.
    /// </summary>
    public class Network
    {
        /// <summary>
        /// Gets or sets the networking mode for the device or application.
        /// </summary>
        [JsonPropertyName("NetworkMode")]
        public NetworkingNetworkMode? networkMode { get; set; } = NetworkingNetworkMode.Auto;

        /// <summary>
        /// Gets or sets a value indicating whether the system automatically obtains an IP address.
        /// </summary>
        [JsonPropertyName("AutoObtainIpAddress")]
        public bool? autoObtainIpAddress { get; set; } = true;

        /// <summary>
        /// Gets or sets the IP address associated with the device or network interface.
        /// </summary>
        [JsonPropertyName("IpAddress")]
        public string ipAddress { get; set; } = "10.0.0.1";

        /// <summary>
        /// Gets or sets the subnet mask used to determine the network portion of an IP address.
        /// </summary>
        [JsonPropertyName("SubnetMask")]
        public string subnetMask { get; set; } = "255.255.254.0";

        /// <summary>
        /// Gets or sets the network gateway address used to route traffic between networks.
        /// </summary>
        [JsonPropertyName("NetworkGateway")]
        public string networkGateway { get; set; } = "10.0.0.1";

        /// <summary>
        /// Gets or sets the IP address of the DNS server.
        /// </summary>
        [JsonPropertyName("DnsIpAddress")]
        public string dnsIpAddress { get; set; } = "8.8.8.8";

        /// <summary>
        /// MAC address of network interface. In IEEE Std 802-2014 notation.
        /// </summary>
        [JsonPropertyName("MacAddress")]
        public string macAddress { get; set; } = "30-9C-23-C9-58-9A";

        /// <summary>
        /// Deserializes a JSON string into a <see cref="Network"/> instance.
        /// </summary>
        /// <param name="data">The JSON data to deserialize.</param>
        /// <returns>A <see cref="Network"/> object representing the deserialized JSON data.</returns>
        public static Network FromJson(string data) => JsonSerializer.Deserialize<Network>(data, SerializerSettings.Settings);

        /// <summary>
        /// Serializes the current instance of <see cref="Network"/> to its equivalent string
        /// representation.
        /// </summary>
        /// <remarks>The returned string is formatted according to the specified DRATAVO serializer
        /// settings.</remarks>
        /// <returns>A JSON-formatted <see cref="string"/> that represents the current <see
        /// cref="Network"/> instance.</returns>
        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }

    /// <summary>
    /// Represents the complete networking state of a device, including LAN and WLAN interfaces,
    /// Bluetooth address, and IPv4, IPv6 and NTP settings.
    /// </summary>
    public class Networking
    {
        /// <summary>
        /// Gets or sets the wired LAN network settings.
        /// </summary>
        [JsonPropertyName("Lan")]
        public Network lan { get; set; }

        /// <summary>
        /// Gets or sets the wireless LAN configuration.
        /// </summary>
        [JsonPropertyName("WLan")]
        public WifiConfiguration wlan { get; set; }

        /// <summary>
        /// Gets or sets the Bluetooth address of the device.
        /// </summary>
        [JsonPropertyName("BluetoothAddress")]
        public string bluetoothAddress { get; set; } = "11:22:33:44:55:66";

        /// <summary>
        /// Gets or sets the SSID of the wireless network.
        /// </summary>
        [JsonPropertyName("SSID")]
        public string ssid { get; set; } = "DRATAVO-Wifi";

        /// <summary>
        /// Gets or sets a value indicating whether Wi-Fi is enabled.
        /// </summary>
        [JsonPropertyName("WifiEnabled")]
        public bool? wifiEnabled { get; set; } = true;

        /// <summary>
        /// Gets or sets the network interface configuration.
        /// </summary>
        [JsonPropertyName("NwtworkConfiuration")]
        public NetworkConfiguration networkConfiguration { get; set; } = new NetworkConfiguration();

        /// <summary>
        /// Gets or sets the IPv4 settings.
        /// </summary>
        [JsonPropertyName("IPV4Setings")]
        public IPV4Settings iPV4Settings { get; set; } = new IPV4Settings();

        /// <summary>
        /// Gets or sets the IPv6 settings.
        /// </summary>
        [JsonPropertyName("IPV6Setings")]
        public IPV6Settings iPV6Settings { get; set; } = new IPV6Settings();

        /// <summary>
        /// Gets or sets the NTP settings.
        /// </summary>
        [JsonPropertyName("NTPSettings")]
        public NTPSettings nTPSettings { get; set; } = new NTPSettings();

        /// <summary>
        /// Deserializes a JSON string into a <see cref="Networking"/> instance.
        /// </summary>
        /// <param name="data">The JSON data to deserialize.</param>
        /// <returns>A <see cref="Networking"/> object representing the deserialized JSON data.</returns>
        public static Networking FromJson(string data) => JsonSerializer.Deserialize<Networking>(data, SerializerSettings.Settings);

        /// <summary>
        /// Serializes the current instance of <see cref="Networking"/> to its JSON representation.
        /// </summary>
        /// <returns>A JSON-formatted <see cref="string"/> that represents the current instance.</returns>
        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }

    /// <summary>
    /// Represents general information about a device, including its identification, firmware, memory,
    /// and system details.
    /// </summary>
    /// <remarks>This class provides properties to access and configure device metadata such as name, ID,
    /// type, manufacturer, firmware, and networking information. It also includes nested settings
    /// objects for general configuration and system information. The class supports JSON serialization
    /// and deserialization for use in network communications and storage.</remarks>
    public class GeneralInfo
    {
        /// <summary>
        /// Gets or sets the name assigned to the device.
        /// </summary>
        [JsonPropertyName("DeviceName")]
        public string deviceName { get; set; } = "Generic Thermal Simulator";

        /// <summary>
        /// Gets or sets the unique identifier for the device.
        /// </summary>
        [JsonPropertyName("DeviceId")]
        public string deviceId { get; set; } = "ec2d9ede-5fa0-4286-9ee4-f93f815c3c15";

        /// <summary>
        /// Gets or sets the type of the device.
        /// </summary>
        [JsonPropertyName("DeviceType")]
        public string deviceType { get; set; } = "DRATAVO@@RESTPrinterSimulator@@1";

        /// <summary>
        /// Gets or sets the date and time of the firmware release, including the time zone offset.
        /// </summary>
        [JsonPropertyName("FirmwareDate")]
        public DateTimeOffset? firmwareDate { get; set; } = DateTime.Now;

        /// <summary>
        /// Gets or sets the name of the manufacturer associated with this item.
        /// </summary>
        [JsonPropertyName("Manufacturer")]
        public string manufacturer { get; set; } = "DRATAVO Inc.";

        /// <summary>
        /// Gets or sets the unique identifier associated with the device.
        /// </summary>
        [JsonPropertyName("Serial")]
        public string serial { get; set; } = "0f89f66c-c3a0-4555-af7f-e785db85698c";

        /// <summary>
        /// Gets or sets the firmware version information for the device.
        /// </summary>
        [JsonPropertyName("Firmware")]
        public string firmware { get; set; } = "1.1.10A";

        /// <summary>
        /// Gets or sets the size of the device's memory, in megabytes (MB).
        /// </summary>
        [JsonPropertyName("MemorySize")]
        public double? memorySize { get; set; } = 4096;

        /// <summary>
        /// Gets or sets the fully qualified domain name (FQDN) associated with the device.
        /// </summary>
        [JsonPropertyName("FQDN")]
        public string fqdn { get; set; } = "";

        /// <summary>
        /// Gets or sets a value indicating whether the application is currently connected.
        /// </summary>
        [JsonPropertyName("Connected")]
        public bool connected { get; set; } = true;

        /// <summary>
        /// Gets or sets the general settings used for configuration.
        /// </summary>
        [JsonPropertyName("General")]
        public GeneralSettings general { get; set; } = new GeneralSettings();

        /// <summary>
        /// Gets or sets the system information associated with the current context.
        /// </summary>
        [JsonPropertyName("SystemInfo")]
        public SystemInfo systemInfo { get; set; } = new SystemInfo();

        /// <summary>
        /// Deserializes a JSON string into a <see cref="GeneralInfo"/> object.
        /// </summary>
        /// <param name="data">The JSON string to deserialize.</param>
        /// <returns>A <see cref="GeneralInfo"/> instance populated with the data from the JSON string.</returns>
        public static GeneralInfo FromJson(string data) => JsonSerializer.Deserialize<GeneralInfo>(data, SerializerSettings.Settings);

        /// <summary>
        /// Serializes the current instance of <see cref="GeneralInfo"/> to its equivalent string
        /// representation in JSON format.
        /// </summary>
        /// <returns>A <see cref="string"/> containing the JSON representation of the current <see cref="GeneralInfo"/> object.</returns>
        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }

    /// <summary>
    /// NTP Settings.
    /// </summary>
    public class NTPSettings
    {
        /// <summary>
        /// NTP Error.
        /// </summary>
        public bool NetNtpError { get; set; }

        /// <summary>
        /// FTP Enable.
        /// </summary>
        public bool NetFtpEnable { get; set; }

        /// <summary>
        /// NTP Enable.
        /// </summary>
        public bool NetNtpEnable { get; set; } = true;

        /// <summary>
        /// NTP Server.
        /// </summary>
        public string NetNtpServer { get; set; } = "time.google.com";

        /// <summary>
        /// LPD Enable.
        /// </summary>
        public bool NetLpdEnable { get; set; } = true;

        /// <summary>
        /// LPD DNS.
        /// </summary>
        public bool NetLpdDns { get; set; } = true;

        /// <summary>
        /// FTP Timeout.
        /// </summary>
        public int NetFtpTimeout { get; set; } = 60;
    }

    /// <summary>
    /// Represents configuration settings that control network interface behavior and options.
    /// </summary>
    /// <remarks>This class provides properties to manage network interface selection, ARP (Address
    /// Resolution Protocol) behavior, and various LAN proxy features. Each property allows fine-tuned
    /// control over network interface activation, identification, and connectivity options. Use this class to
    /// configure how network connections are established and maintained.</remarks>
    public class NetworkConfiguration
    {
        /// <summary>
        /// Gets or sets the network selection mode.
        /// </summary>
        public string NetSelectMode { get; set; } = "Auto";

        /// <summary>
        /// Gets or sets the ARP period.
        /// </summary>
        public int NetArpPeriod { get; set; } = 30;

        /// <summary>
        /// Gets or sets a value indicating whether ARP extra is enabled.
        /// </summary>
        public bool NetArpExtra { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the network interface is active.
        /// </summary>
        public bool NetActive { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the LAN FQDN is enabled.
        /// </summary>
        public bool NetLanFqdnEnabled { get; set; }

        /// <summary>
        /// Gets or sets the LAN FQDN.
        /// </summary>
        public string NetLanFqdn { get; set; } = "printer.local";

        /// <summary>
        /// Gets or sets a value indicating whether LAN Option 12 is enabled.
        /// </summary>
        public bool NetLanOpt12Enabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether LAN port queue is enabled.
        /// </summary>
        public bool NetLanPortQueue { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether LAN legacy mode is enabled.
        /// </summary>
        public bool NetLanLegacy { get; set; }

        /// <summary>
        /// Gets or sets the LAN IP mode.
        /// </summary>
        public string NetLanIpMode { get; set; } = "DHCP";

        /// <summary>
        /// Gets or sets the LAN IP address.
        /// </summary>
        public string NetLanIp { get; set; } = "192.168.1.100";

        /// <summary>
        /// Gets or sets the LAN netmask.
        /// </summary>
        public string NetLanNetmask { get; set; } = "255.255.255.0";

        /// <summary>
        /// Gets or sets the LAN gateway.
        /// </summary>
        public string NetLanGateway { get; set; } = "192.168.1.1";

        /// <summary>
        /// Gets or sets the LAN DNS.
        /// </summary>
        public string NetLanDns { get; set; } = "8.8.8.8";

        /// <summary>
        /// Gets or sets the LAN port 1.
        /// </summary>
        public int NetLanPort1 { get; set; } = 9100;

        /// <summary>
        /// Gets or sets the LAN port 2.
        /// </summary>
        public int NetLanPort2 { get; set; } = 515;

        /// <summary>
        /// Gets or sets the LAN port 3.
        /// </summary>
        public int NetLanPort3 { get; set; } = 631;

        /// <summary>
        /// Gets or sets a value indicating whether LAN proxy is enabled.
        /// </summary>
        public bool NetLanProxyEnabled { get; set; }

        /// <summary>
        /// Gets or sets the LAN proxy server.
        /// </summary>
        public string NetLanProxyServer { get; set; } = "";

        /// <summary>
        /// Gets or sets the LAN proxy no-proxy list.
        /// </summary>
        public string NetLanProxyNoProxy { get; set; } = "";
    }

    /// <summary>
    /// Represents the configuration settings for an IPv4 network interface.
    /// </summary>
    /// <remarks>This class encapsulates properties related to IPv4 networking, such as IP assignment
    /// mode, subnet mask, gateway, and DNS server address. It is typically used to configure or retrieve
    /// network settings for devices that require IPv4 connectivity. All properties are serializable for use in
    /// REST APIs or configuration management.</remarks>
    public class IPV4Settings
    {
        /// <summary>
        /// Gets or sets the method used to assign IP addresses.
        /// </summary>
        [JsonPropertyName("IpMode")]
        public string ipMode { get; set; } = "Static";

        /// <summary>
        /// Gets or sets the subnet mask used to determine the network portion of an IP address.
        /// </summary>
        [JsonPropertyName("Netmask")]
        public string netmask { get; set; } = "255.255.255.0";

        /// <summary>
        /// Gets or sets the IP address of the default gateway for the network.
        /// </summary>
        [JsonPropertyName("Gateway")]
        public string? gateway { get; set; } = "192.168.1.1";

        /// <summary>
        /// Gets or sets the IP address of the Domain Name System (DNS) server.
        /// </summary>
        [JsonPropertyName("Dns")]
        public string dns { get; set; } = "8.8.8.8";
    }

    /// <summary>
    /// Represents the configuration settings for an IPv6 network interface.
    /// </summary>
    /// <remarks>This class encapsulates properties related to IPv6 networking, such as IP assignment
    /// mode, prefix length, gateway, and DNS server address. It is typically used to configure or retrieve
    /// network settings for devices that require IPv6 connectivity. All properties are serializable for use in
    /// REST APIs or configuration management.</remarks>
    public class IPV6Settings
    {
        /// <summary>
        /// Gets or sets the mode used for assigning IP addresses.
        /// </summary>
        [JsonPropertyName("IpMode")]
        public string ipMode { get; set; } = "Static";

        /// <summary>
        /// Gets or sets the length of the network prefix, in bits.
        /// </summary>
        [JsonPropertyName("PrefixLength")]
        public int prefixLength { get; set; } = 64;

        /// <summary>
        /// Gets or sets the IP address of the network gateway used to route traffic outside the local
        /// network.
        /// </summary>
        [JsonPropertyName("Gateway")]
        public string? gateway { get; set; } = "2001:db8::ff";

        /// <summary>
        /// Gets or sets the IP address of the DNS server.
        /// </summary>
        [JsonPropertyName("Dns")]
        public string dns { get; set; } = "2001:4860:4860::8888";
    }

    /// <summary>
    /// Represents an error returned by an operation, containing a description of the error.
    /// </summary>
    /// <remarks>This class is typically used to encapsulate error information returned from service
    /// operations. The serialized property names are interoperable with external systems that expect specific error
    /// formats.</remarks>
    public partial class Error
    {
        /// <summary>
        /// Gets or sets a description of the item.
        /// </summary>
        [JsonPropertyName("Description")]
        public string Description { get; set; }
    }

    /// <summary>
    /// Represents the response to a request, holding either a success value or an error.
    /// </summary>
    public class Response
    {
        /// <summary>
        /// Gets or sets the success value of the response.
        /// </summary>
        [JsonPropertyName("Success")]
        public string success { get; set; }

        /// <summary>
        /// Gets or sets the error returned with the response.
        /// </summary>
        [JsonPropertyName("Error")]
        public Error error { get; set; }

        /// <summary>
        /// Deserializes a JSON string into a <see cref="Response"/> object.
        /// </summary>
        /// <param name="data">The JSON string to deserialize.</param>
        /// <returns>A <see cref="Response"/> instance populated from the specified JSON string.</returns>
        public static Response FromJson(string data) => JsonSerializer.Deserialize<Response>(data, SerializerSettings.Settings);

        /// <summary>
        /// Serializes the current instance of <see cref="Response"/> to its JSON representation.
        /// </summary>
        /// <returns>A <see cref="string"/> containing the JSON representation of the current <see cref="Response"/>.</returns>
        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }

    /// <summary>
    /// Represents configuration settings for label printing and measurement operations.
    /// </summary>
    /// <remarks>The LabelSettings class provides properties to control automatic measurement, label
    /// rotation, media size checking, and head check behavior during printing. All properties are serializable for
    /// use in printer configuration and communication. These settings are typically passed to a printer or label
    /// printing service to customize how labels are processed and validated before printing.</remarks>
    public class LabelSettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether automatic measurement is enabled.
        /// </summary>
        [JsonPropertyName("AutoMeasure")]
        public bool autoMeasure { get; set; }

        /// <summary>
        /// Gets or sets the rotation angle, in degrees, applied to labels.
        /// </summary>
        [JsonPropertyName("LabelRotation")]
        public int labelRotation { get; set; } = 90;

        /// <summary>
        /// Gets or sets a value indicating whether the media size should be checked during printing.
        /// </summary>
        [JsonPropertyName("CheckMediaSize")]
        public bool checkMediaSize { get; set; } = true;

        /// <summary>
        /// Determines whether full or partial checks are performed when verifying the head status.
        /// </summary>
        [JsonPropertyName("HeadCheckMode")]
        public string headCheckMode { get; set; } = "Full";

        /// <summary>
        /// Gets or sets the number of pages to check for head verification prior to a print job.
        /// </summary>
        [JsonPropertyName("HeadCheckPages")]
        public int headCheckPages { get; set; } = 5;

        /// <summary>
        /// Gets or sets the horizontal image offset, in pixels.
        /// </summary>
        [JsonPropertyName("ImageHorizontal")]
        public int imageHorizontal { get; set; } = 5;

        /// <summary>
        /// Gets or sets the vertical image offset, in pixels.
        /// </summary>
        [JsonPropertyName("ImageVertical")]
        public int imageVertical { get; set; } = 10;
    }

    /// <summary>
    /// Represents a collection of files and associated configuration details for a folder.
    /// </summary>
    /// <remarks>This class encapsulates information about files contained within a folder, including
    /// allowed file types and operation timeouts. It is typically used to serialize and deserialize folder metadata
    /// to and from JSON format.</remarks>
    public class Folder
    {
        /// <summary>
        /// Gets or sets the collection of files contained in the folder.
        /// </summary>
        [JsonPropertyName("Files")]
        public List<File>? files { get; set; }

        /// <summary>
        /// Gets or sets a list of file extensions that are permitted for upload or processing.
        /// </summary>
        [JsonPropertyName("AllowedTypes")]
        public List<string>? allowedTypes { get; set; }

        /// <summary>
        /// Gets or sets the maximum amount of time, in seconds, that an operation is allowed to run before it times
        /// out.
        /// </summary>
        [JsonPropertyName("Timeout")]
        public int? Timeout { get; set; }

        /// <summary>
        /// Deserializes a JSON string into a <see cref="Folder"/> object.
        /// </summary>
        /// <param name="data">The JSON string to deserialize. Must be a valid representation of a <see cref="Folder"/>.</param>
        /// <returns>A <see cref="Folder"/> instance populated from the specified JSON string.</returns>
        /// <exception cref="JsonException">Thrown when the JSON string is invalid or does not represent a valid <see cref="Folder"/> object.</exception>
        public static Folder FromJson(string data) => JsonSerializer.Deserialize<Folder>(data, SerializerSettings.Settings);

        /// <summary>
        /// Serializes the current instance of <see cref="Folder"/> to its equivalent JSON representation.
        /// </summary>
        /// <remarks>The serialization uses the DRATAVO serializer settings.</remarks>
        /// <returns>A <see cref="string"/> containing the JSON representation of the current <see cref="Folder"/>.</returns>
        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }

    /// <summary>
    /// Represents a file with associated metadata, including its name, path, type, size, and access permissions.
    /// </summary>
    /// <remarks>This class is typically used to serialize and deserialize file information, such as when
    /// exchanging file metadata in JSON format. All properties correspond to file attributes and are annotated for
    /// interoperability with REST APIs or configuration systems.</remarks>
    public class File
    {
        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        [JsonPropertyName("Name")]
        public string name { get; set; } = "file";

        /// <summary>
        /// Gets or sets the file path associated with the item.
        /// </summary>
        [JsonPropertyName("Path")]
        public string path { get; set; } = "/home/DRATAVO/files/file";

        /// <summary>
        /// Gets or sets the type of the file, such as its format or category.
        /// </summary>
        [JsonPropertyName("Type")]
        public string type { get; set; } = "jpeg";

        /// <summary>
        /// Gets or sets the size of the file, in bytes.
        /// </summary>
        [JsonPropertyName("Size")]
        public double? size { get; set; } = 400;

        /// <summary>
        /// Gets or sets a value indicating whether the item is read-only.
        /// </summary>
        [JsonPropertyName("ReadOnly")]
        public bool? readOnly { get; set; } = true;

        /// <summary>
        /// Deserializes a JSON string into a <see cref="File"/> object.
        /// </summary>
        /// <param name="data">The JSON string to deserialize. Must be a valid representation of a <see cref="File"/>.</param>
        /// <returns>A <see cref="File"/> instance populated from the specified JSON string.</returns>
        /// <exception cref="JsonException">Thrown when the JSON string is invalid or does not represent a valid <see cref="File"/>.</exception>
        public static File FromJson(string data) => JsonSerializer.Deserialize<File>(data, SerializerSettings.Settings);

        /// <summary>
        /// Serializes the current instance of <see cref="File"/> to its equivalent JSON representation.
        /// </summary>
        /// <remarks>The serialization uses the DRATAVO serializer settings.</remarks>
        /// <returns>A <see cref="string"/> containing the JSON representation of the current <see cref="File"/>.</returns>
        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }

    /// <summary>
    /// Represents configuration and usage details for a printer.
    /// </summary>
    /// <remarks>MemorySettings provides properties that describe the available and total memory
    /// resources on a printer, including RAM and flash memory. All properties are serializable for use in
    /// transmitting printer status or configuration information over network protocols.</remarks>
    public class MemorySettings
    {
        /// <summary>
        /// Gets or sets the amount of free RAM available, in megabytes (MB).
        /// </summary>
        [JsonPropertyName("FreeRAM")]
        public int FreeRAM
        {
            // Every read returns a new random value from 800 to 1024 MB, because the upper bound
            // of Random.Next is exclusive. Two serializations of the same instance can therefore
            // report different free RAM. Random.Shared can be read from several threads at once
            // without extra locking.
            get => Random.Shared.Next(800, 1025); 
            // The assigned value goes into the property's backing field. Having a public setter
            // lets JsonSerializer write a FreeRAM value from incoming JSON into this property.
            set => field = value;
        }

        /// <summary>
        /// Gets or sets the amount of available flash memory, in megabytes (MB).
        /// </summary>
        [JsonPropertyName("FlashMemoryAvailable")]
        public int FlashMemoryAvailable { get; set; } = 512;

        /// <summary>
        /// Gets or sets the total amount of flash memory available, in megabytes (MB).
        /// </summary>
        [JsonPropertyName("FlashMemoryTotal")]
        public int FlashMemoryTotal { get; set; } = 2048;

        /// <summary>
        /// Gets or sets the total amount of random access memory (RAM) available, in megabytes (MB).
        /// </summary>
        [JsonPropertyName("TotalRAM")]
        public int TotalRAM { get; set; } = 4096;
    }

    /// <summary>
    /// Represents the configuration settings for a printing operation, including print mode, media handling, and
    /// additional print options.
    /// </summary>
    /// <remarks>PrintSettings encapsulates all configurable options required to control the behavior and
    /// quality of a print job. Properties such as PrintMode, MediaHandling, DarknessLevel, and others allow
    /// fine-tuned control over outcomes like print quality, media offset, and sensor selection. This class is
    /// typically used to serialize and transmit print job configurations to a printer or printing service via JSON,
    /// ensuring interoperability with web-based APIs or printer control software.</remarks>
    public class PrintSettings
    {
        /// <summary>
        /// Gets or sets the mode used for printing operations.
        /// </summary>
        [JsonPropertyName("PrintMode")]
        public string printMode { get; set; } = "Direct Thermal";

        /// <summary>
        /// Gets or sets the method used to handle media during processing.
        /// </summary>
        [JsonPropertyName("MediaHandling")]
        public string mediaHandling { get; set; } = "Tear Off";

        /// <summary>
        /// Gets or sets the darkness level used for rendering.
        /// </summary>
        [JsonPropertyName("DarknessLevel")]
        public double darknessLevel { get; set; } = 50;

        /// <summary>
        /// Gets or sets the number of rows by which content is offset.
        /// </summary>
        [JsonPropertyName("RowOffset")]
        public double rowOffset { get; set; } = 0;

        /// <summary>
        /// Gets or sets the offset, in columns, from the start of the row.
        /// </summary>
        [JsonPropertyName("ColumnOffset")]
        public double columnOffset { get; set; } = 0;

        /// <summary>
        /// Gets or sets the type of sensor to be used.
        /// </summary>
        [JsonPropertyName("SensorType")]
        public string sensorType { get; set; } = "Transmissive";

        /// <summary>
        /// Gets or sets the range of valid darkness levels.
        /// </summary>
        [JsonPropertyName("DarknessRange")]
        public string darknessRange { get; set; } = "0-100";

        /// <summary>
        /// Gets or sets the mode controlling how paper is moved backward after printing.
        /// </summary>
        [JsonPropertyName("BackfeedMode")]
        public string backfeedMode { get; set; } = "Default";

        /// <summary>
        /// Gets or sets a value indicating whether a print head check should be performed before printing.
        /// </summary>
        [JsonPropertyName("HeadCheck")]
        public bool headCheck { get; set; } = true;

        /// <summary>
        /// Gets or sets the delay before the media is backed up after printing.
        /// </summary>
        [JsonPropertyName("BackupDelay")]
        public double backupDelay { get; set; } = 10;

        /// <summary>
        /// Gets or sets the dot density used for printing.
        /// </summary>
        [JsonPropertyName("DotDensity")]
        public double dotDensity { get; set; } = 10;

        /// <summary>
        /// Gets or sets the mode that controls the quality of printed output.
        /// </summary>
        [JsonPropertyName("PrintQuality")]
        public string printQuality { get; set; } = "High";

        /// <summary>
        /// Gets or sets the type of paper to be used.
        /// </summary>
        [JsonPropertyName("PaperType")]
        public string paperType { get; set; } = "Standard";

        /// <summary>
        /// Gets or sets a value indicating whether automatic calibration is enabled.
        /// </summary>
        [JsonPropertyName("AutoCalibration")]
        public bool autoCalibration { get; set; } = true;

        /// <summary>
        /// Gets or sets the preheat temperature, in degrees Celsius.
        /// </summary>
        [JsonPropertyName("PreheatTemperature")]
        public double preheatTemperature { get; set; } = 25;

        /// <summary>
        /// Gets or sets the mode used to handle errors during operation.
        /// </summary>
        [JsonPropertyName("ErrorHandlingMode")]
        public string errorHandlingMode { get; set; } = "Retry";

        /// <summary>
        /// Gets or sets a value indicating whether the last label should be reprinted.
        /// </summary>
        [JsonPropertyName("ReprintLastLabel")]
        public bool reprintLastLabel { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether the cutter is enabled.
        /// </summary>
        [JsonPropertyName("CutterEnabled")]
        public bool cutterEnabled { get; set; } = false;

        /// <summary>
        /// Gets or sets the label configuration settings.
        /// </summary>
        [JsonPropertyName("LabelSettings")]
        public LabelSettings LabelSettings { get; set; } = new LabelSettings();
    }

    /// <summary>
    /// Represents the configuration settings for input and output management across Ethernet, wireless, and
    /// Bluetooth interfaces.
    /// </summary>
    /// <remarks>Use <see cref="IOSettings"/> to enable or disable management of specific input/output channels
    /// supported by the device. These settings control whether the device actively manages Ethernet, wireless
    /// networking, Bluetooth, or RFID communications, allowing for fine-grained control over device connectivity and
    /// resource usage.</remarks>
    public class IOSettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether Ethernet I/O management is enabled.
        /// </summary>
        [JsonPropertyName("ManageIOEthernet")]
        public bool manageIOEthernet { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether wireless I/O operations are managed.
        /// </summary>
        [JsonPropertyName("ManageIOWireless")]
        public bool manageIOWireless { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether Bluetooth I/O operations are managed by the system.
        /// </summary>
        [JsonPropertyName("ManageIOBluetooth")]
        public bool manageIOBluetooth { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether RFID I/O operations are enabled.
        /// </summary>
        [JsonPropertyName("ManageIORFID")]
        public bool manageIORFID { get; set; } = false;
    }

    /// <summary>
    /// Represents the firewall configuration settings for a device, including controls for TCP, UDP, ICMP, and
    /// additional protocol options.
    /// </summary>
    /// <remarks>FirewallSettings encapsulates properties used to manage inbound and outbound traffic rules
    /// on a device. These settings are typically applied to enforce security policies and restrict access based on
    /// protocol, port, or type. Properties are provided for both standard and additional protocol configurations,
    /// allowing for granular control over allowed traffic. All properties are serializable for use in
    /// network management applications and device configuration APIs.</remarks>
    public class FirewallSettings
    {
        /// <summary>
        /// Gets or sets the allowed TCP source rule.
        /// </summary>
        [JsonPropertyName("AllowTcpSrc")]
        public string allowTcpSrc { get; set; } = "";

        /// <summary>
        /// Gets or sets the allowed TCP destination rule.
        /// </summary>
        [JsonPropertyName("AllowTcpDst")]
        public string allowTcpDst { get; set; } = "";

        /// <summary>
        /// Gets or sets the allowed UDP source rule.
        /// </summary>
        [JsonPropertyName("AllowUdpSrc")]
        public string allowUdpSrc { get; set; } = "";

        /// <summary>
        /// Gets or sets the allowed UDP destination rule.
        /// </summary>
        [JsonPropertyName("AllowUdpDst")]
        public string allowUdpDst { get; set; } = "";

        /// <summary>
        /// Gets or sets the allowed ICMP type rule.
        /// </summary>
        [JsonPropertyName("AllowIcmpType")]
        public string allowIcmpType { get; set; } = "";

        /// <summary>
        /// Gets or sets the additional allowed TCP source rule.
        /// </summary>
        [JsonPropertyName("AllowAdditionalTcpSrc")]
        public string allowAdditionalTcpSrc { get; set; } = "";

        /// <summary>
        /// Gets or sets the additional allowed TCP destination rule.
        /// </summary>
        [JsonPropertyName("AllowAdditionalTcpDst")]
        public string allowAdditionalTcpDst { get; set; } = "";

        /// <summary>
        /// Gets or sets the additional allowed UDP source rule.
        /// </summary>
        [JsonPropertyName("AllowAdditionalUdpSrc")]
        public string allowAdditionalUdpSrc { get; set; } = "";

        /// <summary>
        /// Gets or sets the additional allowed UDP destination rule.
        /// </summary>
        [JsonPropertyName("AllowAdditionalUdpDst")]
        public string allowAdditionalUdpDst { get; set; } = "";

        /// <summary>
        /// Gets or sets the additional allowed ICMP type rule.
        /// </summary>
        [JsonPropertyName("AllowAdditionalIcmpType")]
        public string allowAdditionalIcmpType { get; set; } = "";
    }

    /// <summary>
    /// Represents the status and metadata of an operation related to device management or messaging.
    /// </summary>
    /// <remarks>The Operation class encapsulates information about the result of an operation, including
    /// its unique token, status code, and status text. It also provides serialization methods for converting
    /// instances to and from JSON format. This class is typically used to communicate operation results in
    /// DRATAVO-based device management scenarios.</remarks>
    public class Operation
    {
        /// <summary>
        /// Gets or sets the status code representing the current state of the operation.
        /// </summary>
        [JsonPropertyName("aepDmOperationStatus")]
        public int? OperationStatus { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier used to correlate related operation messages.
        /// </summary>
        [JsonIgnore]
        public string OperationMessageId { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the current operation.
        /// </summary>
        [JsonPropertyName("aepDmOperationToken")]
        public Guid OperationToken { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Gets or sets the status text associated with the current operation.
        /// </summary>
        [JsonPropertyName("aepDmOperationStatusText")]
        public string OperationStatusText { get; set; } = string.Empty;

        /// <summary>
        /// Deserializes a JSON string into an <see cref="Operation"/> object.
        /// </summary>
        /// <param name="data">The JSON string to deserialize. Must be a valid representation of an Operation instance.</param>
        /// <returns>An <see cref="Operation"/> instance that corresponds to the specified JSON string.</returns>
        /// <exception cref="JsonException">Thrown if the JSON string is not valid or cannot be deserialized into an Operation object.</exception>
        public static Operation FromJson(string data) => JsonSerializer.Deserialize<Operation>(data, SerializerSettings.Settings);

        /// <summary>
        /// Serializes the current instance of Operation to its equivalent JSON representation.
        /// </summary>
        /// <remarks>The serialization uses the DRATAVO serializer settings.</remarks>
        /// <returns>A JSON-formatted string containing the serialized representation of the current Operation instance.</returns>
        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }

    /// <summary>
    /// Represents configurable power management options for a device, including button behavior, sleep timers, and
    /// temperature shutdown thresholds.
    /// </summary>
    /// <remarks>Use PowerSettings to control power-saving features and shutdown behavior on supported
    /// devices. All properties are serializable for use with APIs or configuration storage.</remarks>
    public class PowerSettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether the power button is enabled.
        /// </summary>
        [JsonPropertyName("PowerButtonEnable")]
        public string powerButtonEnable { get; set; } = "True";

        /// <summary>
        /// Gets or sets the power down time interval, in minutes, before the device shuts down.
        /// </summary>
        [JsonPropertyName("PowerDownTime")]
        public string powerDownTime { get; set; } = "5";

        /// <summary>
        /// Gets or sets the sleep time of the device.
        /// </summary>
        [JsonPropertyName("SleepTime")]
        public string sleepTime { get; set; } = "10";

        /// <summary>
        /// Gets or sets the power sleep timer of the device.
        /// </summary>
        [JsonPropertyName("PowerSleepTimer")]
        public int powerSleepTimer { get; set; } = 10;

        /// <summary>
        /// Gets or sets the power shutdown timer of the device.
        /// </summary>
        [JsonPropertyName("PowerShutdownTimer")]
        public int powerShutdownTimer { get; set; } = 60;

        /// <summary>
        /// Gets or sets the power down timeout, in minutes, for RF communication modules.
        /// </summary>
        [JsonPropertyName("RFPowerDownTimeout")]
        public string rFPowerDownTimeout { get; set; } = "15";

        /// <summary>
        /// Gets or sets the high temperature threshold, in Celsius, above which the device will attempt to shut down.
        /// </summary>
        [JsonPropertyName("ShutdownTempHigh")]
        public string shutdownTempHigh { get; set; } = "80";

        /// <summary>
        /// Gets or sets the low temperature threshold, in degrees Celsius, below which the device will attempt a
        /// shutdown.
        /// </summary>
        [JsonPropertyName("ShutdownTempLow")]
        public string shutdownTempLow { get; set; } = "-10";

        /// <summary>
        /// Gets or sets a value indicating whether legacy mode is enabled.
        /// </summary>
        [JsonPropertyName("LegacyMode")]
        public bool legacyMode { get; set; } = false;
    }

    /// <summary>
    /// Represents configuration options for printer operation, including timeouts, scripts,
    /// and fault handling.
    /// </summary>
    /// <remarks>GeneralSettings provides properties to control printer behavior such as host timeouts,
    /// escape sequence dialects, fault handling strategies, and startup scripts. Modifying
    /// these options allows customization of printer communication and error recovery.
    /// All properties are serializable for use in printer configuration management.</remarks>
    public class GeneralSettings
    {
        /// <summary>
        /// Gets or sets the escape sequence dialect used for printer control commands.
        /// </summary>
        [JsonPropertyName("EscSequences")]
        public string escSequences { get; set; } = "Standard";

        /// <summary>
        /// Gets or sets the fault handling action.
        /// </summary>
        [JsonPropertyName("FaultHandlingLevel")]
        public string faultHandlingLevel { get; set; } = "Medium";

        /// <summary>
        /// Gets or sets the number of retry attempts when a fault is encountered during processing.
        /// </summary>
        [JsonPropertyName("FaultHandlingRetryCount")]
        public string faultHandlingRetryCount { get; set; } = "3";

        /// <summary>
        /// Gets or sets the action taken to handle gaps or voids between labels by moving the label media over a
        /// specified distance.
        /// </summary>
        [JsonPropertyName("FaultHandlingVoidDistance")]
        public string faultHandlingVoidDistance { get; set; } = "5";

        /// <summary>
        /// Gets or sets the host timeout, in seconds, used for printer communication.
        /// </summary>
        [JsonPropertyName("HostTimeout")]
        public string hostTimeout { get; set; } = "30";

        /// <summary>
        /// Gets or sets the imaging mode used by the application.
        /// </summary>
        [JsonPropertyName("ImagingMode")]
        public string imagingMode { get; set; } = "Auto";

        /// <summary>
        /// Gets or sets the encryption algorithm used for encrypted script files.
        /// </summary>
        [JsonPropertyName("EncryptedFileAlgorithm")]
        public string encryptedFileAlgorithm { get; set; } = "AES-256";

        /// <summary>
        /// Gets or sets the name of the periodic script executed by the printer.
        /// </summary>
        [JsonPropertyName("PeriodicScriptName")]
        public string periodicScriptName { get; set; } = "maintenance.sh";

        /// <summary>
        /// Gets or sets the interval, in minutes, between periodic script executions.
        /// </summary>
        [JsonPropertyName("PeriodicScriptTime")]
        public string periodicScriptTime { get; set; } = "1";

        /// <summary>
        /// Gets or sets the name of the script that runs once when the printer starts before the network is ready.
        /// </summary>
        [JsonPropertyName("RunOnceScript")]
        public string runOnceScript { get; set; } = "setup.sh";

        /// <summary>
        /// Gets or sets the configuration to be used when the application starts.
        /// </summary>
        [JsonPropertyName("StartupConfig")]
        public string startupConfig { get; set; } = "Default";

        /// <summary>
        /// Gets or sets the name of the startup script executed when the application starts.
        /// </summary>
        [JsonPropertyName("StartupScript")]
        public string startupScript { get; set; } = "boot.sh";

        /// <summary>
        /// Gets or sets the name of the manufacturer of the printer.
        /// </summary>
        [JsonPropertyName("Manufacturer")]
        public string manufacturer { get; set; } = "Honeywell";

        /// <summary>
        /// Gets or sets the present sensor threshold value.
        /// </summary>
        [JsonPropertyName("PresentSensorThreshold")]
        public string presentSensorThreshold { get; set; } = "10";
    }

    /// <summary>
    /// Represents configuration options for network services on a device, including protocol activation, service
    /// ports, authentication, and SNMP settings.
    /// </summary>
    /// <remarks>GeneralNetworkSettings encapsulates the enablement and configuration of various network
    /// protocols, such as SNMP, Telnet, LPD, SFTP, FTP, HTTP, and TCP Print. Use this class to manage network
    /// service availability, port assignments, and credentials. All properties are serializable for use in
    /// device configuration scenarios and remote management.</remarks>
    public class GeneralNetworkSettings
    {
        /// <summary>
        /// Gets or sets the name of the network interface that is currently active for communication.
        /// </summary>
        [JsonPropertyName("ActiveInterface")]
        public string activeInterface { get; set; } = "eth0";

        /// <summary>
        /// Gets or sets enabled or disabled.
        /// </summary>
        [JsonPropertyName("SNMPEnable")]
        public bool snmpEnable { get; set; } = true;

        /// <summary>
        /// Gets or sets enabled or disabled.
        /// </summary>
        [JsonPropertyName("TelnetEnable")]
        public bool telnetEnable { get; set; } = false;

        /// <summary>
        /// Gets or sets enabled or disabled.
        /// </summary>
        [JsonPropertyName("LPDPrintEnable")]
        public bool lpdPrintEnable { get; set; } = false;

        /// <summary>
        /// Gets or sets enabled or disabled.
        /// </summary>
        [JsonPropertyName("SFTPServerEnable")]
        public bool sftpServerEnable { get; set; } = false;

        /// <summary>
        /// Gets or sets enabled or disabled.
        /// </summary>
        [JsonPropertyName("HTTPServerEnable")]
        public bool httpServerEnable { get; set; } = true;

        /// <summary>
        /// Gets or sets enabled or disabled.
        /// </summary>
        [JsonPropertyName("TCPPrintEnable")]
        public bool tcpPrintEnable { get; set; } = true;

        /// <summary>
        /// Gets or sets the port number used by the SFTP server.
        /// </summary>
        [JsonPropertyName("SFTPServerPort")]
        public int sftpServerPort { get; set; } = 22;

        /// <summary>
        /// Gets or sets the username required to access the SFTP server.
        /// </summary>
        [JsonPropertyName("SFTPServerUsername")]
        public string sftpServerUsername { get; set; } = "admin";

        /// <summary>
        /// Gets or sets the directory path used as the root for SFTP server operations.
        /// </summary>
        [JsonPropertyName("SFTPServerDirectory")]
        public string sftpServerDirectory { get; set; } = "/var/sftp";

        /// <summary>
        /// Gets or sets a value indicating whether the FTP server service is enabled.
        /// </summary>
        [JsonPropertyName("FTPServerEnable")]
        public bool ftpServerEnable { get; set; } = true;

        /// <summary>
        /// Gets or sets the port number on which the FTP server listens for incoming connections.
        /// </summary>
        [JsonPropertyName("FTPServerPort")]
        public int ftpServerPort { get; set; } = 21;

        /// <summary>
        /// Gets or sets the username required to authenticate with the FTP server.
        /// </summary>
        [JsonPropertyName("FTPServerUsername")]
        public string ftpServerUsername { get; set; } = "ftp_user";

        /// <summary>
        /// Gets or sets the password used to authenticate with the FTP server.
        /// </summary>
        [JsonPropertyName("FTPServerPassword")]
        public string ftpServerPassword { get; set; } = "password123";

        /// <summary>
        /// Gets or sets the root directory on the FTP server where files are stored.
        /// </summary>
        [JsonPropertyName("FTPServerDirectory")]
        public string ftpServerDirectory { get; set; } = "/home/ftp";

        /// <summary>
        /// Gets or sets the IP address designated to receive SNMP trap notifications.
        /// </summary>
        [JsonPropertyName("SNMPTRAPIP")]
        public string snmptrapIp { get; set; } = "192.168.1.100";
    }

    /// <summary>
    /// Represents configuration settings for device input behavior, including feed button state, input mode, and RF
    /// button enablement.
    /// </summary>
    /// <remarks>Use InputSettings to control how the device processes input events and interacts with
    /// user interface elements. All properties are serialized with JSON property names compatible with device
    /// management protocols.</remarks>
    public class InputSettings
    {
        /// <summary>
        /// Gets or sets the current state of the printer's feed button.
        /// </summary>
        [JsonPropertyName("FeedButton")]
        public string feedButton { get; set; } = "Enabled";

        /// <summary>
        /// Gets or sets the input mode used to interpret user interactions with the interface.
        /// </summary>
        [JsonPropertyName("InputMode")]
        public string inputMode { get; set; } = "Touch";

        /// <summary>
        /// Gets or sets a value indicating whether the RF button is enabled.
        /// </summary>
        [JsonPropertyName("RFButtonEnable")]
        public bool rFButtonEnable { get; set; } = true;
    }

    /// <summary>
    /// Represents configuration settings for enabling or disabling device services, including network, security, and
    /// management protocols.
    /// </summary>
    /// <remarks>The ServiceManagementSettings class allows administrators to control the availability of
    /// various device services such as FTP, SSH, SNMP, and additional protocols. Use this class to manage device
    /// security posture and remote management capabilities as required by deployment policies.</remarks>
    public class ServiceManagementSettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether management of FTP services is enabled.
        /// </summary>
        [JsonPropertyName("ManageServicesFTP")]
        public bool manageServicesFTP { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether management of Net1 services is enabled.
        /// </summary>
        [JsonPropertyName("ManageServicesNet1")]
        public bool manageServicesNet1 { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether the web server management is enabled.
        /// </summary>
        [JsonPropertyName("ManageServicesWebServer")]
        public bool manageServicesWebServer { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether management of smart systems services is enabled.
        /// </summary>
        [JsonPropertyName("ManageServicesSmartSystems")]
        public bool manageServicesSmartSystems { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether management of Line Printer Daemon (LPD) services is enabled.
        /// </summary>
        [JsonPropertyName("ManageServicesLPR")]
        public bool manageServicesLPR { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether management of SNMP services is enabled.
        /// </summary>
        [JsonPropertyName("ManageServicesSNMP")]
        public bool manageServicesSNMP { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether SSH management services are enabled.
        /// </summary>
        [JsonPropertyName("ManageServicesSSH")]
        public bool manageServicesSSH { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether management of XML services is enabled.
        /// </summary>
        [JsonPropertyName("ManageServicesXML")]
        public bool manageServicesXML { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether management of time server services is enabled.
        /// </summary>
        [JsonPropertyName("ManageServicesTimeServer")]
        public bool manageServicesTimeServer { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether device management services are enabled.
        /// </summary>
        [JsonPropertyName("ManageServicesDeviceManagement")]
        public bool manageServicesDeviceManagement { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether management of IKEv2 services is enabled.
        /// </summary>
        [JsonPropertyName("ManageServicesIKEv2")]
        public bool manageServicesIKEv2 { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether management of Telnet services is enabled.
        /// </summary>
        [JsonPropertyName("ManageServicesTelnet")]
        public bool manageServicesTelnet { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether management of the connectivity agent service is enabled.
        /// </summary>
        [JsonPropertyName("ManageServicesConnectivityAgent")]
        public bool manageServicesConnectivityAgent { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether management of VII services is enabled.
        /// </summary>
        [JsonPropertyName("ManageServicesVII")]
        public bool manageServicesVII { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether management of Point-to-Point Protocol (PPP) services is enabled.
        /// </summary>
        [JsonPropertyName("ManageServicesPPP")]
        public bool manageServicesPPP { get; set; } = false;
    }

    /// <summary>
    /// Represents the firmware and revision details for a printer module, including checksums, version numbers, and
    /// release dates for boot and main firmware components.
    /// </summary>
    /// <remarks>Use this class to communicate printer firmware information over the network in JSON format.
    /// All properties correspond to specific firmware components or version details.</remarks>
    public class PrintModule
    {
        /// <summary>
        /// Gets or sets the checksum value of the main module for integrity verification.
        /// </summary>
        [JsonPropertyName("MainChecksum")]
        public string MainChecksum { get; set; } = "A1B2C3D4";

        /// <summary>
        /// Gets or sets the date when the USER BOOT module was compiled.
        /// </summary>
        [JsonPropertyName("BootDate")]
        public string BootDate { get; set; } = "2024-02-18";

        /// <summary>
        /// Gets or sets the build date of the main firmware image.
        /// </summary>
        [JsonPropertyName("MainDate")]
        public string MainDate { get; set; } = "2024-02-19";

        /// <summary>
        /// Gets or sets the version of the USER BOOT module, which is updated each time the module is modified.
        /// </summary>
        [JsonPropertyName("BootVersion")]
        public string BootVersion { get; set; } = "1.0.0";

        /// <summary>
        /// Gets or sets the version number of the main module.
        /// </summary>
        [JsonPropertyName("MainVersion")]
        public string MainVersion { get; set; } = "1.2.3";

        /// <summary>
        /// Gets or sets the checksum of the USER BOOT module.
        /// </summary>
        [JsonPropertyName("BootChecksum")]
        public string BootChecksum { get; set; } = "E5F6G7H8";
    }

    /// <summary>
    /// Represents configuration settings for RESTful server operations, including security, client certificates, and
    /// notification options.
    /// </summary>
    /// <remarks>RegistrySettings encapsulates parameters that control how a server interacts with remote
    /// clients over REST APIs, including authentication, SSL/TLS certificate management, and push notification
    /// preferences. All properties are serializable for use in profile management and configuration synchronization
    /// scenarios.</remarks>
    public class RegistrySettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether the REST service automatically starts when the application launches.
        /// </summary>
        [JsonPropertyName("RestStartAuto")]
        public bool restStartAuto { get; set; }

        /// <summary>
        /// Gets or sets the URL used for auto profile processing.
        /// </summary>
        [JsonPropertyName("RestAutoUrl")]
        public string restAutoUrl { get; set; } = "";

        /// <summary>
        /// Gets or sets the certificate used by a client when establishing a secure connection.
        /// </summary>
        [JsonPropertyName("RestClientCert")]
        public string restClientCert { get; set; } = "";

        /// <summary>
        /// Gets or sets the root certificate authority (CA) used to validate server certificates.
        /// </summary>
        [JsonPropertyName("RestRootCA")]
        public string restRootCA { get; set; } = "";

        /// <summary>
        /// Gets or sets a value indicating whether the REST push notifications are enabled.
        /// </summary>
        [JsonPropertyName("RestPushNot")]
        public bool restPushNot { get; set; } = false;

        /// <summary>
        /// Gets or sets the private key used for cryptographic operations such as signing or decryption.
        /// </summary>
        [JsonPropertyName("RestPrivateKey")]
        public string restPrivateKey { get; set; } = "";

        /// <summary>
        /// Gets or sets a value indicating whether FQDN values are accepted in the payload with a MAC address.
        /// </summary>
        [JsonPropertyName("RestAllowFQDN")]
        public bool restAllowFQDN { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether a passphrase is required for encrypting and decrypting data for REST
        /// operations.
        /// </summary>
        [JsonPropertyName("RestPassphraseEnable")]
        public bool restPassphraseEnable { get; set; } = false;
    }

    /// <summary>
    /// Represents configuration settings for media behavior during printing and processing events.
    /// </summary>
    /// <remarks>MediaSettings allows clients to specify actions to be taken for various media-related
    /// events, such as power-up, head-down detection, and button interactions. Each property defines the action to be
    /// performed when the corresponding event occurs. These settings are typically used to customize device behavior
    /// for labeling, printing, and media handling operations.</remarks>
    public class MediaSettings
    {
        /// <summary>
        /// Defines the command executed when the system powers up.
        /// </summary>
        public string PowerUpAction { get; set; } = "test";

        /// <summary>
        /// Defines the action taken when device is placed in a position where the printhead is down.
        /// </summary>
        public string HeadDownAction { get; set; } = "test";

        /// <summary>
        /// Defines the action that occurs when the Feed button is held down.
        /// </summary>
        public string HoldFeedButtonAction { get; set; } = "test";

        /// <summary>
        /// Defines the command executed after label counter reaches a value.
        /// </summary>
        public string LabelCounter { get; set; } = "test";

        /// <summary>
        /// Gets or sets the label top-of-form sensitivity level, representing the threshold at which the sensor detects
        /// the start of a label.
        /// </summary>
        public string LTSSensitivityLevel { get; set; } = "test";

        /// <summary>
        /// Gets or sets the setting for an immediate stop of media output operations.
        /// </summary>
        public string MediaOutImmediateStop { get; set; } = "test";
    }
}
