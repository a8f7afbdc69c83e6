namespace Dratavo.HelpDesk.Framework.Security.Clients
{
    using System;
    using System.Net.Http;

    public static class RestApiConnectionExtensions
    {
        /// <summary>
        /// Passes the caller's token on: later requests of the connection carry the Authorization header of the request
        /// being served; a request without one leaves the connection's token as it is.
        /// </summary>
        public static void ApplyToken(this IRestApiConnection connection, HttpRequestMessage request)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            var authorization = request?.Headers.Authorization;
            if (authorization != null)
            {
                connection.ApplyToken(authorization.Parameter, authorization.Scheme);
            }
        }
    }
}
