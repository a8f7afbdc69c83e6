using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Dratavo.Connect.SemanticEngine.Parser
{
    // Enumerations of the connect-definitions schema; the XML carries the member names as text.
    // Only the members that the code names are listed.

    /// <summary>
    /// How an action argument is used (Arg semanticType attribute, a comma list of flags).
    /// </summary>
    [Flags]
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [XmlType(Namespace = "http://www.dratavo.net/connect-definitions")]
    public enum ArgSemanticType
    {
        Not_Set = 0,
        Wifi_Client = 1 << 0,
        Ethernet_Client = 1 << 1,
        Registry_Client = 1 << 2,
        Certificate_key = 1 << 3,
        Wifi_Client_PKCS12 = 1 << 4,
        Ethernet_Client_PKCS12 = 1 << 5,
        Generic_Client = 1 << 6,
        Mqtt_Client = 1 << 7,
        Mqtt_Server_Root = 1 << 8,
        Connect_FileStore_Client = 1 << 9,
        Connect_FileStore_Server_Root = 1 << 10,
        Connect_FileStore_Server_Root_PushFile = 1 << 11,
        Connect_Root = 1 << 12,
        Registry_Service_Root = 1 << 13,
        Http_Server = 1 << 14,
        Logs_Purpose = 1 << 15,
        Certificate = 1 << 16,
    }

    /// <summary>
    /// What an action does (Action semanticType attribute, a comma list of flags).
    /// </summary>
    [Flags]
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [XmlType(Namespace = "http://www.dratavo.net/connect-definitions")]
    public enum ActionSemanticType
    {
        Unknown = 0,
        DeployCertificateDeviceAction = 1 << 0,
        RequestCheckIn = 1 << 1,
        DownloadFile = 1 << 2,
        DeployPackage = 1 << 3,
        ProduceDataFile = 1 << 4,
        ApplyConfiguration = 1 << 5,
        GenerateCertificate = 1 << 6,
        ProduceInstallableDataFile = 1 << 7,
    }

    /// <summary>
    /// Meaning of a data point (DataPoint semanticType attribute); None when not given.
    /// </summary>
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [XmlType(Namespace = "http://www.dratavo.net/connect-definitions")]
    public enum DataPointSemanticType
    {
        None = 0,
        AlertId,
        AlertMessage,
        AlertDescription,
        AlertTimeStamp,
        Fqdn,
        IPv4,
        IPv6,
        MacAddress,
        SerialNumber,
        HardwareModel,
        Manufacturer,
        FirmwareVersion,
    }

    /// <summary>
    /// Device remoteControlCapability attribute; the management server maps it by name.
    /// </summary>
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [XmlType(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
    public enum DeviceRemoteControlCapability
    {
        NotAvailable,
        HTMLRemoteControl,
    }
}
