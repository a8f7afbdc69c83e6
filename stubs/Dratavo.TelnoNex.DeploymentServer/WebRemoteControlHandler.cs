// Stand-in for Dratavo.TelnoNex.DeploymentServer.WebRemoteControlHandler, declared nowhere in this tree.
using System;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl.Web.Messages;

namespace Dratavo.TelnoNex.DeploymentServer
{
    /// <summary>
    /// Takes the web remote-control request (signature 216) of a WebSocket client and passes it to
    /// <see cref="WebRemoteControlRequestProcessor"/>; later data belongs to whatever that links the client to.
    /// </summary>
    public class WebRemoteControlHandler : IProtocolHandler
    {
        public static Func<IConnection, WebRemoteControlRequest, Task> WebRemoteControlRequestProcessor { get; set; }

        public void OnConnected(IConnection connection)
        {
        }

        public void OnClosed(IConnection connection)
        {
            (connection.CustomProtocol as IDisposable)?.Dispose();
        }

        public bool Process(IConnection connection, Stream stream)
        {
            if (PocketMessage.GetMessageInfo(stream, out int length, out _) != WebRemoteControlMessage.WebRemoteControlMessageSignature)
            {
                return false;
            }
            if (length > stream.Length - stream.Position)
            {
                return true;
            }

            var request = new WebRemoteControlRequest();
            request.Deserialize(stream);
            var processor = WebRemoteControlRequestProcessor;
            if (processor == null)
            {
                request.Dispose();
                return false;
            }
            _ = processor(connection, request);
            return true;
        }
    }
}
