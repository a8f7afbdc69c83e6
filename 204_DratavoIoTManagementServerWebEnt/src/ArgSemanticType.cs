namespace Dratavo.IoT.ManagementServer.WebEntities
{
    /// <summary>
    /// Binds arg with persistent attributes if needed
    /// </summary>
    public enum ArgSemanticType
    {
        /// <summary>
        /// Default
        /// </summary>
        Not_Set = 0,

        /// <summary>
        /// Indicates that argument is a generic client
        /// </summary>
        Generic_Client = 1,

        /// <summary>
        /// Indicates that argument is Mqtt_Client
        /// </summary>
        Mqtt_Client = 2,

        /// <summary>
        /// Indicates that argument is Mqtt_Server_Root
        /// </summary>
        Mqtt_Server_Root = 3,

        /// <summary>
        /// Indicates that argument is FileStore Client
        /// </summary>
        Connect_FileStore_Client = 4,

        /// <summary>
        /// Indicates that argument is FileStore Server root
        /// </summary>
        Connect_FileStore_Server_Root = 5,

        /// <summary>
        /// Indicates that argument is FileStore Server root for push file 
        /// </summary>
        Connect_FileStore_Server_Root_PushFile = 6,

        /// <summary>
        /// Indicates that argument is a generic server root
        /// </summary>
        Connect_Root = 7,

        /// <summary>
        /// Indicates that argument is Registry_Client
        /// </summary>
        Registry_Client = 8,

        /// <summary>
        /// Indicates that argument is Registry_Service_Root
        /// </summary>
        Registry_Service_Root = 9,

        /// <summary>
        /// Indicates specific registry key identifier that should be added to Action Queue on the device.
        /// </summary>
        Certificate_key = 10,

        /// <summary>
        /// Indicates client wifi setting
        /// </summary>
        Wifi_Client = 11,

        /// <summary>
        /// Indicates http server setting
        /// </summary>
        Http_Server = 12,

        /// <summary>
        /// Indicates logs purpose.
        /// </summary>
        Logs_Purpose = 13,

        /// <summary>
        /// Indicates the certificate.
        /// </summary>
        Certificate = 14,

        /// <summary>
        /// Indicates client ethernet setting
        /// </summary>
        Ethernet_Client = 15,
    }
}
