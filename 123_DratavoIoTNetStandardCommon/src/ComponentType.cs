namespace Dratavo.IoT.NetStandardCommon
{
    /// <summary>
    /// ComponentType contains the different types of components which supports clustering.
    /// Please add to the bottom in order to preserve the API contract in case an
    /// enum is renumbered.
    /// </summary>
    public enum ComponentType
    {
        Unknown = 0,
        /// <summary>
        /// Members after Unknown are numbered implicitly, so inserting one here shifts every later
        /// value and breaks stored or transmitted numbers.
        /// </summary>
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
        SnmpPA
    }
}
