namespace Dratavo.HelpDesk.Framework.Common
{
    using System.Net.Http;
    using Dratavo.HelpDesk.Framework.Security;

    public static class HttpResponseMessageExtensions
    {
        /// <summary>
        /// Throws <see cref="RestRequestException"/> with the status and the body of a failed response.
        /// </summary>
        public static void EnsureRestSuccessStatusCode(this HttpResponseMessage response)
        {
            // Only a status outside 200–299 throws. The body is read first so the exception
            // carries whatever explanation the server sent.
            if (!response.IsSuccessStatusCode)
            {
                var content = response.Content == null ? null : response.Content.ReadAsStringAsync().Result;
                throw new RestRequestException(
                    string.Format("{0} {1} answered {2} ({3})", response.RequestMessage?.Method, response.RequestMessage?.RequestUri, (int)response.StatusCode, response.ReasonPhrase),
                    response.StatusCode,
                    content);
            }
        }
    }
}
