namespace Dratavo.RemoteControl.Server.Core;

/// <summary>
/// Channel type
/// </summary>
public enum ChannelType
{
    /// <summary>
    /// device
    /// </summary>
    Device,
    /// <summary>
    /// client
    /// </summary>
    Client,
    /// <summary>
    /// web client (WCF WebSocket host)
    /// </summary>
    Web,
    /// <summary>
    /// web client (Comm WebSocket host)
    /// </summary>
    WebSocket
}
