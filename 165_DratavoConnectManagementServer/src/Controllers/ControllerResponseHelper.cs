using Microsoft.AspNetCore.Http;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    /// <summary>
    /// Builds the result of a controller action: the value with the given status code, written in
    /// the format the request asks for (an HttpResponseMessage value goes through
    /// HttpResponseMessageOutputFormatter).
    /// </summary>
    public static class ControllerResponseHelper
    {
        public static ObjectResult CreateResponse(HttpRequest request, HttpStatusCode statusCode, object value = null)
        {
            return new ObjectResult(value) { StatusCode = (int)statusCode };
        }
    }
}
