/*
 * Contract for sending a remote HTTP request message and getting its response message
 * asynchronously.
 */
namespace Dratavo.IoT.Protocols.Utilities.RemoteControl
{
    using System.Threading.Tasks;
    using Messages;

    public interface IRemoteControlHandler
    {
        Task<RemoteHttpResponseMessage> ExecuteRemoteHttpRequestAsync(RemoteHttpRequestMessage remoteHttpRequest);
    }
}
