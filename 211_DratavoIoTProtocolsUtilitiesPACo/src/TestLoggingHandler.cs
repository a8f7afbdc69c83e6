/*
 * A handler in an HTTP client pipeline that writes each request and its body to the console,
 * forwards the request to the inner handler, then writes the response and its body and returns
 * that same response.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.IoT.Protocols.Utilities.PACommon
{
    /// <summary>
    /// This test harness class helps view the raw HTTP requests and responses by writing them to the console.
    /// </summary>
    public class TestLoggingHandler : DelegatingHandler
    {
        public TestLoggingHandler(HttpMessageHandler innerHandler) : base(innerHandler)
        { }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // ToString shows method, URI, version and headers but not the body, so the body is
            // read separately.
            Console.WriteLine(request.ToString());
            if (request.Content != null)
                Console.WriteLine(await request.Content.ReadAsStringAsync());
            else
                Console.WriteLine("Request content is empty");

            var response = await base.SendAsync(request, cancellationToken);

            Console.WriteLine(response.ToString());
            if (response.Content != null)
                Console.WriteLine(await response.Content.ReadAsStringAsync());
            else
                Console.WriteLine("Response content is empty");

            return response;
        }
    }
}
