using Dratavo.Comm.Protocol;
using Message = Dratavo.Comm.Protocol.Message;

namespace Dratavo.RemoteControl.Server.Core;

/// <summary>
/// Message Router Interface
/// </summary>
public interface IMessageRouter
{
    /// <summary>
    /// Routes the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="source">The source.</param>
    void Route(Message message, IChannel source);

    /// <summary>
    /// Routes the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="source">The source.</param>
    void Route(PocketMessage message, IChannel source);

    /// <summary>
    /// Channels the disconnected.
    /// </summary>
    /// <param name="channel">The channel.</param>
    void ChannelDisconnected(IChannel channel);
}
