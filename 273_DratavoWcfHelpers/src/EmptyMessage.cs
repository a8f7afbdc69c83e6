/*
 * Builds a bodiless WCF response message with raw web body format and a chosen HTTP status, 200 by
 * default; any failure disposes the partly built message and rethrows.
 */
using System.Net;
using System.ServiceModel.Channels;

namespace Dratavo.WcfHelpers
{
    public static class EmptyMessage
    {
        public static Message Create() => Create(HttpStatusCode.OK);

        public static Message Create(HttpStatusCode statusCode)
        {
            Message message = null;
            try
            {
                // With no body writer the message is empty, so the HTTP response carries only a
                // status and headers.
                message = Message.CreateMessage(MessageVersion.None, "empty");
                var webFormatMessage = new WebBodyFormatMessageProperty(WebContentFormat.Raw);
                message.Properties.Add(WebBodyFormatMessageProperty.Name, webFormatMessage);
                var httpResponse = new HttpResponseMessageProperty
                {
                    StatusCode = statusCode
                };
                message.Properties.Add(HttpResponseMessageProperty.Name, httpResponse);
                return message;
            }
            catch
            {
                ((System.IDisposable)message)?.Dispose();
                throw;
            }
        }
    }
}
