/*
 * Lets controller actions return an HttpResponseMessage, for example one relayed from another
 * server. The formatter copies its status code, reason phrase, headers, content headers and body
 * onto the ASP.NET Core response. The message is disposed once the copy is done.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.Primitives;

namespace Dratavo.Connect.ManagementServer.Utilities
{
    public class HttpResponseMessageOutputFormatter : IOutputFormatter
    {
        public bool CanWriteResult(OutputFormatterCanWriteContext context)
        {
            return context.Object is HttpResponseMessage;
        }

        public async Task WriteAsync(OutputFormatterWriteContext context)
        {
            var response = context.HttpContext.Response;
            // CanWriteResult already limits this formatter to HttpResponseMessage, so this branch
            // only fires if the formatter is called outside that check.
            if (context.Object is not HttpResponseMessage httpResponseMessage)
            {
                throw new InvalidOperationException("Unsupported type for HttpResponseMessageOutputFormatter: " + (context.Object?.GetType()?.Name ?? "?"));
            }

            using (httpResponseMessage)
            {
                response.StatusCode = (int)httpResponseMessage.StatusCode;
                // The reason phrase can only be set when the server exposes the response feature;
                // otherwise it is left as is.
                var responseFeature = context.HttpContext.Features.Get<IHttpResponseFeature>();
                if (responseFeature != null)
                {
                    responseFeature.ReasonPhrase = httpResponseMessage.ReasonPhrase;
                }

                var responseHeaders = httpResponseMessage.Headers;

                // Ignore the HttpResponseMessage.IsSuccessStatusCode flag - just forward the status code

                // Strip Transfer-Encoding if Chunked == true
                if (responseHeaders.TransferEncodingChunked == true && responseHeaders.TransferEncoding.Count == 1)
                {
                    // According to RFC 7230, Transfer-Encoding: chunked must always be the last value
                    // If it is present, count must == 1 and the only value is "chunked"
                    // so clearing this collection is valid
                    responseHeaders.TransferEncoding.Clear();
                }

                // Headers are appended rather than set, so values already on the response are kept
                // alongside the relayed ones.
                foreach (var keyValuePair in responseHeaders)
                {
                    response.Headers.Append(keyValuePair.Key, keyValuePair.Value.ToArray());
                }

                var content = httpResponseMessage.Content;
                // A message without content ends the response after the status and headers.
                if (content == null)
                {
                    return;
                }

                var contentLengthHeader = content.Headers.ContentLength;

                foreach (var keyValuePair in content.Headers)
                {
                    response.Headers.Append(keyValuePair.Key, keyValuePair.Value.ToArray());
                }

                // The body is streamed into the response before the using block disposes the
                // message and its content.
                await content.CopyToAsync(response.Body);
            }
        }
    }
}
