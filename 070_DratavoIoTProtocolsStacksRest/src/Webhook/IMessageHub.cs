using System.Net;
using System.Threading.Tasks;
using Dratavo.IoT.Protocols.Utilities.Messages;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Webhook
{
    /// <summary>
    /// Webhook hub contract: subscriber registration with access tokens, notifying adapters, and
    /// processing adapter messages.
    /// </summary>
    public interface IMessageHub
    {
        void SetMessageHandler(WebhookReceiverHandler handler);
        string Unsubscribe(string subscriberId);
        string Subscribe(string subscriberId, string accessToken);
        string GetAccessToken(string subscriberId);
        Task<HttpStatusCode> NotifyAdapter(NotificationMsg message);
        Task ProcessMessage(AdapterMessage msg);
    }
}
