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
        AdcsLinuxCertificate = 131072,
        AdcsWindowsCertificate = 262144,
        AdcsWindowsTemplate = 524288,
        CertificateAuthority = 1048576,
        CertificateDratavoConnectRootPlainText = 2097152,
        CertificateFile = 4194304,
        CertificatePassword = 8388608,
        CertificateSelection = 16777216,
        CertificateTemplate = 33554432,
        IntermediateCaCertificate = 67108864,
        LeafCertificate = 134217728,
        OtherCertificate = 268435456,
        Pkcs12 = 536870912,
        Pkcs7 = 1073741824,
        FileStoreReturnAsBase64String = 1 << 31,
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
        ActiveEncodingForLabels = 13,
        AlertType = 14,
        ConnectionStatus = 15,
        Darkness = 16,
        DeviceName = 17,
        DeviceOSType = 18,
        DeviceOSVersion = 19,
        DotsPerInch = 20,
        EDGE_LINKED_PRINTER = 21,
        IMEI = 22,
        LabelHeight = 23,
        LabelWidth = 24,
        LinkedAgentId = 25,
        LinkedPrinterId = 26,
        Location = 27,
        MEID = 28,
        MediaType = 29,
        PRINTER_LINKED_AGENT = 30,
        PrintLanguage = 31,
        PrintSpeed = 32,
        TcpPort = 33,
        UDID = 34,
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
