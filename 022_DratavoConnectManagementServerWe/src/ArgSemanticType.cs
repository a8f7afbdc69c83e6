namespace Dratavo.Connect.ManagementServer.WebEntities;

/// <summary>
/// Provides a mechanism for declaring how an action argument should be used.
/// Typically used when translating the arguments in the Protocol Adapter ontology to the SQL database 
/// (and through to the UI)
/// </summary>
public enum ArgSemanticType
{
    /// <summary>
    /// Not_Set
    /// </summary>
    Not_Set = 0,

    /// <summary>
    /// Marks an action argument as requiring (or specifying) a client identifier
    /// </summary>
    Generic_Client = 1,

    /// <summary>
    /// Marks an action argument as requiring (or specifying) a mqtt client identifier
    /// </summary>
    Mqtt_Client = 2,

    /// <summary>
    /// Marks an action argument as requiring (or specifying) a path on the mqtt server that is an apex/root of some tree of other client identifiers
    /// </summary>
    Mqtt_Server_Root = 3,

    /// <summary>
    /// Marks an action argument as requiring (or specifying) a filestore location identifier of a client
    /// </summary>
    Connect_FileStore_Client = 4,

    /// <summary>
    /// Marks an action argument as requiring (or specifying) a filestore location identifier on the server that is an apex/root of some client's filestore location identifier
    /// </summary>
    Connect_FileStore_Server_Root = 5,

    /// <summary>
    /// Marks an action argument as requiring (or specifying) a filestore location identifier on the server that is an apex/root of some client's filestore location identifier, and should be generated for use in the context of pushing a file
    /// </summary>
    Connect_FileStore_Server_Root_PushFile = 6,

    /// <summary>
    /// Marks an action argument as requiring (or specifying) a connect root path
    /// </summary>
    Connect_Root = 7,

    /// <summary>
    /// Marks an action argument as requiring (or specifying) a windows registry client path
    /// </summary>
    Registry_Client = 8,

    /// <summary>
    /// Marks an action argument as requiring (or specifying) a windows registry service root path
    /// </summary>
    Registry_Service_Root = 9,

    /// <summary>
    /// Marks an action arg as a private-key that is unencrypted on the MS 
    /// </summary>
    Certificate_key = 10,

    /// <summary>
    /// Marks an action argument as requiring (or specifying) a WiFi client identifier
    /// </summary>
    Wifi_Client = 11,

    /// <summary>
    /// Marks an action argument as pertaining to one or more http server paths/url's/endpoints
    /// </summary>
    Http_Server = 12,

    /// <summary>
    /// Marks an action argument as pertaining to a logging category/group
    /// </summary>
    Logs_Purpose = 13,

    /// <summary>
    /// Marks an action arg as a certificate prep'd for sending to a device via connect actions
    /// </summary>
    Certificate = 14,

    /// <summary>
    /// Marks an action argument as requiring (or specifying) a ethernet client identifier
    /// </summary>
    Ethernet_Client = 15,

    /// <summary>
    /// Marks an action argument that carries inline text content (e.g. JSON) to be sent
    /// to the device as a DataFileFromString frame instead of a file path reference.
    /// </summary>
    FileStoreContentAsText = 16
}
