namespace Dratavo.HelpDesk.Framework.SelfHost
{
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web.Http;
    /// <summary>
    /// the custom error result. the error http responses returns an object <see cref="CustomErrorResult"/> class which contains a property Response
    /// of type <see cref="HttpResponseMessage"/> class. This is used by the ExceptionHandling of the webapi
    /// </summary>
    public class CustomErrorResult : IHttpActionResult
    {
        /// <summary>
        /// Gets or sets the response.
        /// </summary>
        public HttpResponseMessage Response { get; set; }

        /// <summary>
        /// Executes the async.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>a <see cref="Task{T}"/> object which has the <see cref="HttpResponseMessage"/> as return value </returns>
        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            // The response is returned as it stands, so it must be set before Web API executes
            // this result.
            return Task.FromResult(Response);
        }
    }
}
