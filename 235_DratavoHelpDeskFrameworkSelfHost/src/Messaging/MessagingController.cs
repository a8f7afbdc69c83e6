namespace Dratavo.HelpDesk.Framework.SelfHost.Messaging
{
    using System.Web.Http;
    using Dratavo.HelpDesk.Framework.Core;
    using Dratavo.HelpDesk.Framework.Messaging;
    using Dratavo.HelpDesk.Framework.RestApi.Security;

    /// <summary>
    /// Where other services' <see cref="RestMessenger"/>s deliver messages ("Messaging/Receive" under the service's base
    /// URI, with a token carrying the Service=Messaging claim): the message goes to the subscribers of this service's
    /// messenger, and their most severe status is the answer.
    /// </summary>
    [RoutePrefix("Messaging")]
    [ClaimAuthorize("Service", "Messaging")]
    public class MessagingController : ApiController
    {
        private readonly RestMessenger _messenger;

        public MessagingController(RestMessenger messenger)
        {
            _messenger = messenger;
        }

        [HttpPost]
        [Route("Receive")]
        public JsonMessageResponse Receive(JsonMessage message)
        {
            if (message == null || string.IsNullOrEmpty(message.Name))
            {
                throw new InvalidInputException("A message with a name is required.");
            }

            return _messenger.HandleMessage(message);
        }
    }
}
