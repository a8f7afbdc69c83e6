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
    Client
}
