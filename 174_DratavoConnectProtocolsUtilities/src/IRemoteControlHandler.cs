/*
 * Declares the contract for turning a remote HTTP request message into a response message.
 */
using Dratavo.Connect.Protocols.Utilities.Messages;

namespace Dratavo.Connect.Protocols.Utilities.RemoteControl;

public interface IRemoteControlHandler
{
    Task<RemoteHttpResponseMessage> ExecuteRemoteHttpRequestAsync(RemoteHttpRequestMessage remoteHttpRequest);
}
