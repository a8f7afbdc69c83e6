/*
 * Lets MVC actions return an HttpResponseMessage and have it written as the ASP.NET Core response:
 * status code, reason phrase, headers and body are copied across, and the message is disposed
 * afterwards.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc.Formatters;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Utilities
{
    public class HttpResponseMessageOutputFormatter : IOutputFormatter
    {
        public bool CanWriteResult(OutputFormatterCanWriteContext context)
        {
            // Other result types are left to other formatters.
            return context.Object is HttpResponseMessage;
        }

        public async Task WriteAsync(OutputFormatterWriteContext context)
        {
            HttpResponse response = context.HttpContext.Response;


            if (context.Object is not HttpResponseMessage httpResponse)
            {
                throw new InvalidOperationException("Unsupported type for HttpResponseMessageOutputFormatter: " + (context.Object?.GetType()?.Name ?? "?"));
            }

            using (httpResponse)
            {
                response.StatusCode = (int)httpResponse.StatusCode;

                var responseFeature = context.HttpContext.Features.Get<IHttpResponseFeature>();
                if (responseFeature != null)
                {
                    responseFeature.ReasonPhrase = httpResponse.ReasonPhrase;
                }

                var responseHeaders = httpResponse.Headers;

                // A Transfer-Encoding of just chunked is cleared so it is not copied onto the
                // response, leaving the framing of the outgoing body to the server.
                if (responseHeaders.TransferEncodingChunked == true && responseHeaders.TransferEncoding.Count == 1)
                {
                    responseHeaders.TransferEncoding.Clear();
                }

                foreach (var header in responseHeaders)
                {
                    response.Headers.Append(header.Key, header.Value.ToArray());
                }

                if (httpResponse.Content != null)
                {
                    var contentHeaders = httpResponse.Content.Headers;

                    // Reading ContentLength lets HttpContentHeaders compute the length and add a
                    // Content-Length header when it can, so that header is included in the copy
                    // below.
                    _ = contentHeaders.ContentLength;

                    foreach (var header in contentHeaders)
                    {
                        response.Headers.Append(header.Key, header.Value.ToArray());
                    }

                    // All headers are set before the body is copied; a message without content
                    // sends only status and headers.
                    await httpResponse.Content.CopyToAsync(response.Body);
                }
            }
        }

    }
}
