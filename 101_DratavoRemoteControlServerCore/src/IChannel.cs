using Dratavo.Comm.Protocol;
using Message = Dratavo.Comm.Protocol.Message;

namespace Dratavo.RemoteControl.Server.Core;

/// <summary>
/// Channel Interface
/// </summary>
public interface IChannel
{
    /// <summary>
    /// Gets the type.
    /// </summary>
    /// <value>
    /// The type.
    /// </value>
    ChannelType Type { get; }

    /// <summary>
    /// Gets the access token.
    /// </summary>
    /// <value>
    /// The access token.
    /// </value>
    string AccessToken { get; }

    /// <summary>
    /// Sends the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    void Send(Message message);

    /// <summary>
    /// Sends the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    void Send(PocketMessage message);

    /// <summary>
    /// Opens this instance.
    /// </summary>
    void Open();

    /// <summary>
    /// Closes this instance.
    /// </summary>
    void Close();
}
