/*
 * Wraps an HTML string as a UTF-8 text/html response by delegating to ContentMessage, then
 * replaces the 200 status that ContentMessage sets with the requested one.
 */
using System.Net;
using System.Text;
using System.ServiceModel.Channels;

namespace Dratavo.WcfHelpers
{
    public static class HTMLMessage
    {
        public static Message Create(string html)
        {
            return Create(html, HttpStatusCode.OK);
        }

        public static Message Create(string html, HttpStatusCode statusCode)
        {
            Message message = null;
            try
            {
                // A null html makes GetBytes throw before any message exists, so nothing is
                // disposed.
                message = ContentMessage.Create(Encoding.UTF8.GetBytes(html), "text/html; charset=UTF-8");

                // ContentMessage adds this property; the branch only covers its absence.
                if (!(message.Properties[HttpResponseMessageProperty.Name] is HttpResponseMessageProperty httpResponse))
                {
                    httpResponse = new HttpResponseMessageProperty();
                    message.Properties.Add(HttpResponseMessageProperty.Name, httpResponse);
                }

                httpResponse.StatusCode = statusCode;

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
