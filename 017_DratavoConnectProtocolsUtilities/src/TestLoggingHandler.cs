/*
 * Sits in an HttpClient handler chain and writes each request and its response to the console,
 * both the message text and the body, around the call to the inner handler.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.Protocols.Utilities.PACommon
{
    public class TestLoggingHandler : DelegatingHandler
    {
        public TestLoggingHandler(HttpMessageHandler innerHandler)
            : base(innerHandler)
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Console.WriteLine(request.ToString());

            if (request.Content != null)
            {
                Console.WriteLine(await request.Content.ReadAsStringAsync());
            }
            else
            {
                Console.WriteLine("Request content is empty");
            }

            // The request is fully logged before it is sent. The response is logged only after the
            // inner handler returns it, and is then passed back unchanged.
            var response = await base.SendAsync(request, cancellationToken);

            Console.WriteLine(response.ToString());

            if (response.Content != null)
            {
                Console.WriteLine(await response.Content.ReadAsStringAsync());
            }
            else
            {
                Console.WriteLine("Response content is empty");
            }

            return response;
        }
    }
}
