using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions;


namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions
{
    /// <summary>
    /// None marks an alert with no network category; WiFi and Wired tell the two network alert
    /// kinds apart.
    /// </summary>
    public enum AlertCategory
    {
        None,
        WiFi,
        Wired
    }
    public enum RequestProcessingFlag
    {
        /// <summary>
        /// Regular logic shall be used.
        /// </summary>
        Regular,
        /// <summary>
        /// The request shall be sent with the broker already connected (if disconnected).
        /// </summary>
        /// 
        Connect,
        /// <summary>
        /// The request shall be sent and the client shall be disconnected after the request is sent.
        /// </summary>
        /// 
        Disconnect
    }

    /// <summary>
    /// Explicit values let the numbers be stored or sent without changing meaning when members are
    /// reordered; the first member of each is zero, the default for an unset field.
    /// </summary>
    public enum RequestProcessingFlow
    {
        Default = 0,
        FirmwareUpdate = 1,
        MqttSettings = 2,
        CertificateUpdate = 3,
        FileDownload = 4
    }
    /// <summary>
    /// Unknown is zero, so an unset value reads as Unknown rather than a real flow.
    /// </summary>
    public enum ResponseProcessingFlow
    {
        Unknown = 0,
        RpcInfo = 1,
        RpcCommand = 2,
        LongRunningCommand = 3,
    }
}
