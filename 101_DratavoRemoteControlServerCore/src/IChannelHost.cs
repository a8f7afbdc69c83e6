namespace Dratavo.RemoteControl.Server.Core;

/// <summary>
/// Channel Host Interface
/// </summary>
public interface IChannelHost
{
    /// <summary>
    /// Gets the server address.
    /// </summary>
    /// <value>
    /// The server address.
    /// </value>
    string ServerAddress { get; }
}
