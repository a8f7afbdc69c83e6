namespace Dratavo.Connect.ProtocolDefinitions.Parser;

using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

/// <summary>
/// Credentials a protocol needs to reach its devices.
/// </summary>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[XmlTypeAttribute(Namespace = "http://www.dratavo.net/connect-definitions")]
public enum ProtocolCredentialType
{
    None,
    SatoUsernameAndPassword,
    SnmpCommunityStrings,
    OnvifUsernamesAndPasswords
}

/// <summary>
/// Where a meta transaction's alerts take the operation id from.
/// </summary>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[XmlTypeAttribute(Namespace = "http://www.dratavo.net/connect-definitions")]
public enum OperationIdEnum
{
    NotSpecified,
    NotUsed,
    Expected,
    ExpectedIfSent,
    Generated
}

/// <summary>
/// What a property mapping maps.
/// </summary>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[XmlTypeAttribute(Namespace = "http://www.dratavo.net/connect-definitions")]
public enum MappingType
{
    CertificateType,
    CertificateProperty
}

/// <remarks/>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[XmlTypeAttribute(Namespace = "http://www.dratavo.net/connect-definitions")]
public enum CertificateProperty
{
    ValidTo
}

/// <summary>
/// The use of a certificate on the device.
/// </summary>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[XmlTypeAttribute(Namespace = "http://www.dratavo.net/connect-definitions")]
public enum CertificateType
{
    WiFi,
    EthernetPort,
    FileStore,
    Mqtt,
    Generic,
    DeviceRegistry,
    HttpServer
}

/// <remarks/>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[XmlTypeAttribute(Namespace = "http://www.dratavo.net/connect-definitions")]
public enum NumericComparator
{
    Equal,
    GreaterThan,
    GreaterThanOrEqual,
    LessThan,
    LessThanOrEqual
}
