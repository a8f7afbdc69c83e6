namespace Dratavo.Connect.Common;

/// <summary>
/// Represent all available modules </summary>
///
public enum ComponentType
{
    /// <summary>
    /// Unknown comes first, so it is value 0, the default for an unset field.
    /// </summary>
    Unknown,
    
    ManagementServer,
    FileStoreService,
    LoggingService,
    WebhookReceiver,
    
    RestPA,
    RestProtocolInstance,
    MqttPA,
    MqttServerInstance,
    SQL,
    DratavoIdentity,
    DratavoXSight,
    MqttRpcPA,
    ProxyService,
    GenericSAML,
    RegistryService,
    ManagementServerSettings,
    SnmpPA,
    OnvifPA,
    CloudLinkBroker,
    Ldap,
    
    PrintServer,
    GoogleCloudPubSub,

    // Short names the installer and its cloning manifest use for the component kinds
    MS,
    LS,
    FS,
    PA,

    // Component kinds of protocol adapters that serve connection points, pushes and webhooks
    AgentConnectionPoints,
    PushNotifications,
    WebHook,

    SemanticConnect,
    SemanticParserEngine,

    // A protocol adapter as a whole (the default kind of ProtocolAdapters rows).
    ProtocolAdapter,
    ActiveDirectory,
    AdminPortal,
    Broker,
    CC,
    ClusterProtocolAdapterConfigTableMaster,
    ClusterProtocolAdapterIncommingQueueMaster,
    ClusterProtocolAdapterOutgoingQueueMaster,
    DatabaseLocalFile,
    Device,
    DratavoConnectOnly,
    DratavoConnectOnlyAmson,
    DratavoDcsIotApiProtocolAdapter,
    EdgeAppliance,
    KnoxManageAdapter,
    KnoxManageConfigAdapter,
    Komax,
    LdapBridge,
    LocalProtocolAdapter,
    MqttDratavoPaCluster,
    MqttRpcCluster,
    NATS,
    NetworkPort,
    Portal,
    ProtocolAdapterFramework,
    ProxyAgent,
    RPA,
    RemoteProtocolAdapter,
    RestDratavoPaCluster,
    SPA,
    SSH,
    SparkplugProtocolAdapter,
    Telnet,
    TransactionEngine,
    WatchdogPing,
    WebAgentBridge,
    WindowsHost,
}
