using System;
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Text;

namespace Dratavo.RemoteControl.Server.MobiControlPermissionsClient.Utilities
{
    /// <summary>
    /// Helper methods for setting and retrieving HTTP request\response credentioals.
    /// </summary>
    public static class BasicAuthHelper
    {
        private static readonly Encoding HttpBasicEncoding = Encoding.UTF8;
        private static readonly char[] ColonSeparator = new[] {':'};
        private const string HttpBasicAuthScheme = "Basic";

        /// <summary>
        /// Returns authentication credentials from the specified HTTP headers.
        /// 
        /// Warning:
        /// Do not use this method if the request has been made with Client Certificate
        /// Authentication.
        /// </summary>
        /// <param name="requestHeaders">HTTP request headers which contain the authentication details.</param>
        /// <returns><see cref="NetworkCredential" /> containing the user name and password used for authentication.</returns>
        /// <exception cref="ArgumentNullException">When <param>requestHeaders</param> is null.</exception>
        public static NetworkCredential GetCredentials(HttpRequestHeaders requestHeaders)
        {
            if (requestHeaders == null)
            {
                throw new ArgumentNullException("requestHeaders");
            }

            AuthenticationHeaderValue authenticationHeader = requestHeaders.Authorization;

            // The scheme comparison is ordinal and case-sensitive, so only "Basic" is accepted,
            // not "basic".
            if (authenticationHeader != null &&
                String.Equals(authenticationHeader.Scheme, HttpBasicAuthScheme, StringComparison.Ordinal))
            {
                // A malformed Base64 parameter throws FormatException here instead of returning
                // null.
                byte[] credentialBytes = Convert.FromBase64String(authenticationHeader.Parameter);
                string basicDecodedString = HttpBasicEncoding.GetString(credentialBytes);
                // The split is limited to two parts so a password containing colons stays whole:
                // "user:pa:ss" gives "user" and "pa:ss". A user name therefore cannot contain a
                // colon.
                String[] credentials = basicDecodedString.Split(ColonSeparator, 2);

                // Decoded text without any colon is treated like a missing or non-Basic header and
                // yields null.
                if (credentials.Length == 2)
                {
                    return new NetworkCredential(credentials[0], credentials[1]);
                }
            }

            return null;
        }

        /// <summary>
        /// Sets Authentication credentials to the specified HTTP headers.
        /// </summary>
        /// <param name="requestHeaders">HTTP request headers to which the authentication header will be added.</param>
        /// <param name="username">User name to be included in the authentication information.</param>
        /// <param name="password">Password to be included in the authentication information. Can be empty.</param>
        public static void SetCredentials(HttpRequestHeaders requestHeaders, string username, string password)
        {
            if (requestHeaders == null)
            {
                throw new ArgumentNullException("requestHeaders");
            }

            if (string.IsNullOrWhiteSpace(username))
            {
                throw new ArgumentException(@"Cannot be null or empty or white space", "username");
            }

            // An empty password is allowed and encodes as "user:", but null is rejected.
            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            // Create Base64-format string for username+password combo
            byte[] credentialBytes = HttpBasicEncoding.GetBytes(String.Format(CultureInfo.InvariantCulture,
                "{0}:{1}", username, password));
            string authenticationString = Convert.ToBase64String(credentialBytes);

            // Set as request headers
            requestHeaders.Authorization = new AuthenticationHeaderValue(HttpBasicAuthScheme, authenticationString);
        }
    }
}
