/*
 * Defines the duplex contract. The client sends raw messages to Receive and the service pushes raw
 * messages back through Send.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Dratavo.RemoteControl.Channel.WebSocket
{
    [ServiceContract(CallbackContract = typeof(IWebSocketServiceCallback))]
    public interface IWebSocketService
    {
        /// <summary>
        /// Action "*" accepts every message whatever its action, and one-way means no reply is
        /// sent.
        /// </summary>
        [OperationContract(IsOneWay = true, Action = "*")]
        void Receive(Message message);
    }

    [ServiceContract]
    public interface IWebSocketServiceCallback
    {
        [OperationContract(IsOneWay = true, Action = "*")]
        void Send(Message message);
    }
}
