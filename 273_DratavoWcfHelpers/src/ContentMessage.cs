/*
 * Builds a WCF response message whose body is a byte array sent as-is: no SOAP envelope, raw web
 * body format, HTTP 200 and a Content-Type header. The overloads chain down to the three-argument
 * Create, which defaults the type to application/octet-stream and the ETag to none. A non-empty
 * ETag also adds caching headers.
 */
using System;
using System.Net;
using System.ServiceModel.Channels;
using Dratavo.WcfHelpers.Internal;

namespace Dratavo.WcfHelpers
{
    public static class ContentMessage
    {
        public static Message Create(byte[] content) => Create(content, "application/octet-stream");

        public static Message Create(byte[] content, string mimeType) => Create(content, mimeType, null);

        /// <summary>
        /// If any step throws, the partly built message is disposed and the exception rethrown;
        /// when the message is still null, disposal is skipped.
        /// </summary>
        public static Message Create(byte[] content, string mimeType, string etag)
        {
            if (content == null)
                throw new ArgumentNullException("content");
            if (mimeType == null)
                throw new ArgumentNullException("mimeType");

            Message message = null;
            try
            {
                message = Message.CreateMessage(MessageVersion.None, "content", new BinaryBodyWriter(content));
                // Raw format tells the web encoder to emit the body bytes unchanged.
                var webFormatMessage = new WebBodyFormatMessageProperty(WebContentFormat.Raw);
                message.Properties.Add(WebBodyFormatMessageProperty.Name, webFormatMessage);
                var httpResponse = new HttpResponseMessageProperty {
                    StatusCode = HttpStatusCode.OK
                };
                httpResponse.Headers[HttpResponseHeader.ContentType] = mimeType;
                if (!string.IsNullOrEmpty(etag))
                {
                    httpResponse.Headers[HttpResponseHeader.CacheControl] = "public,must-revalidate";
                    httpResponse.Headers[HttpResponseHeader.ETag] = etag;
                }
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
