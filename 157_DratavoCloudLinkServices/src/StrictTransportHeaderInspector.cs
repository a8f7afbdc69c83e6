namespace Dratavo.CloudLink.Services
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Dispatcher;

    /// <summary>
    /// Adds the HTTP Strict-Transport-Security header to every HTTP reply, so browsers keep to HTTPS.
    /// </summary>
    internal class StrictTransportHeaderInspector : IDispatchMessageInspector
    {
        private const string HeaderName = "Strict-Transport-Security";
        private const string HeaderValue = "max-age=31536000; includeSubDomains";

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (reply == null)
            {
                return;
            }

            if (!reply.Properties.TryGetValue(HttpResponseMessageProperty.Name, out var property) || !(property is HttpResponseMessageProperty httpResponse))
            {
                httpResponse = new HttpResponseMessageProperty();
                reply.Properties[HttpResponseMessageProperty.Name] = httpResponse;
            }

            httpResponse.Headers[HeaderName] = HeaderValue;
        }
    }
}
