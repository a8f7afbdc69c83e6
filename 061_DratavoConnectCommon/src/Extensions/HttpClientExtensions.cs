using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;

namespace Dratavo.Connect.Common.Extensions
{
    public static class HttpClientExtensions
    {
        private static readonly string NonceCount = "00000001";

        /// <summary>
        /// A friendly extension method that attempts to make a HTTP request to the specified
        /// <paramref name="httpRequest"/>. If no digest auth is necessary, this method will
        /// behave just like <see cref="HttpClient.SendAsync(HttpRequestMessage)"/>
        /// </summary>
        /// <param name="client">The HttpClient to extend</param>
        /// <param name="username">The username to use in the (potential) authentication challenge</param>
        /// <param name="password">The password to use in the (potential) authentication challenge</param>
        /// <param name="httpRequest">The HttpRequestMessage, with all of the desired context</param>
        public static async Task<HttpResponseMessage> SendWithDigestAuthAsync(
            this HttpClient client, string username, string password, HttpRequestMessage httpRequest, CancellationToken ct = default)
        {
            // The first attempt copies method, URI, version, headers and body, so the original request
            // stays unsent and can be sent again with the Authorization header.
            var cloneOfOriginalRequest = new HttpRequestMessage(httpRequest.Method, httpRequest.RequestUri)
            {
                Content = httpRequest.Content,
                Version = httpRequest.Version
            };
            foreach (var header in httpRequest.Headers)
            {
                cloneOfOriginalRequest.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            var response = await client.SendAsync(cloneOfOriginalRequest, ct).ConfigureAwait(false);

            // Return the response to the user if we receive a status code other than 401.
            if (response.StatusCode != HttpStatusCode.Unauthorized)
            {
                return response;
            }

            // A 401 with no Digest challenge is handed back as is; the caller still owns that
            // response.
            var digestAuthenticationCredentials = response.Headers.WwwAuthenticate
                .FirstOrDefault(x => string.Equals(x.Scheme, "Digest", StringComparison.OrdinalIgnoreCase));

            // Return 401 response to user if it doesn't have the Digest scheme or parameters.
            if (digestAuthenticationCredentials == null || string.IsNullOrEmpty(digestAuthenticationCredentials.Parameter))
            {
                return response;
            }

            // Turns 'realm="x", nonce="y"' into key/value pairs with quotes and spaces removed.
            // Pieces without an '=' are skipped, and a repeated key makes ToDictionary
            // throw.
            var digestChallenges = digestAuthenticationCredentials.Parameter
                    .Split(',')
                    .Select(challenge => challenge.Split('=', 2))
                    .Where(kvpArray => kvpArray.Length == 2)
                    .ToDictionary(kvpArray => kvpArray[0].Trim(), kvpArray => kvpArray[1].Trim('\"', ' '));

            var uri = httpRequest.RequestUri.PathAndQuery;
            var digestHeader = await CreateDigestHeaderAsync(username, password, uri, httpRequest.Method, digestChallenges, httpRequest.Content);
            httpRequest.Headers.Add("Authorization", digestHeader);

            // Retry with 'Authorization' header.
            return await client.SendAsync(httpRequest, ct).ConfigureAwait(false);
        }

        private static async Task<string> CreateDigestHeaderAsync(
            string username, string password, string uri, HttpMethod method, IDictionary<string, string> digestChallenges, HttpContent content)
        {
            if (!digestChallenges.TryGetValue("realm", out string? realm) ||
                !digestChallenges.TryGetValue("nonce", out string? nonce) ||
                !digestChallenges.TryGetValue("qop", out string? qop))
            {
                return null;
            }

            digestChallenges.TryGetValue("opaque", out string? opaque);
            if (!digestChallenges.TryGetValue("algorithm", out string? algorithm))
            {
                algorithm = "MD5"; // RFC 1321 Assumed if omitted
            }

            var algorithmType = ParseDigestAlgorithmType(algorithm);
            var hasSess = algorithm.EndsWith("-sess", StringComparison.OrdinalIgnoreCase);
            // A fresh client nonce per header, taken from 123400 up to but not including 9999999.
            // This is why the nonce count can stay fixed at one.
            var clientNonce = RandomNumberGenerator.GetInt32(123400, 9999999).ToString();

            // Calculate RESPONSE.
            var ha1 = hasSess
                ? GenerateHash($"{GenerateHash($"{username}:{realm}:{password}", algorithmType)}:{nonce}:{clientNonce}", algorithmType)
                : GenerateHash($"{username}:{realm}:{password}", algorithmType);

            string ha2;
            if (qop.Equals("auth-int"))
            {
                byte[] bytes;
                if (content != null)
                {
                    var hentity = await content.ReadAsStreamAsync().ConfigureAwait(false);
                    bytes = await hentity.ToArrayAsync().ConfigureAwait(false);
                    // Rewinds the body after hashing so the retry can still send it.
                    hentity.Position = 0;
                }
                else
                {
                    bytes = Array.Empty<byte>();
                }

                ha2 = GenerateHash($"{method}:{uri}:{GenerateHash(bytes, algorithmType)}", algorithmType);
            }
            else
            {
                ha2 = GenerateHash($"{method}:{uri}", algorithmType);
                // Any qop other than exactly "auth-int" is answered as plain "auth".
                qop = "auth";
            }

            // response = H(HA1:nonce:nc:cnonce:qop:HA2).
            var digestResponse = GenerateHash($"{ha1}:{nonce}:{NonceCount}:{clientNonce}:{qop}:{ha2}", algorithmType);
            // The algorithm name goes back exactly as the server sent it. Opaque is added only
            // when the server supplied one.
            var authorization = $"Digest username=\"{username}\", realm=\"{realm}\", nonce=\"{nonce}\", " +
                                $"uri=\"{uri}\", algorithm=\"{algorithm}\", qop={qop}, nc={NonceCount}, " +
                                $"cnonce=\"{clientNonce}\", response=\"{digestResponse}\"" +
                                (string.IsNullOrEmpty(opaque) ? "" : ", opaque=\"" + opaque + "\"");
            return authorization;
        }

        private static string GenerateHash(string input, HashAlgorithmType algorithmType)
        {
            return GenerateHash(Encoding.UTF8.GetBytes(input), algorithmType);
        }

        private static string GenerateHash(byte[] input, HashAlgorithmType algorithmType)
        {
            byte[] hashBytes;

            switch (algorithmType)
            {
                case HashAlgorithmType.Md5:
                    hashBytes = MD5.HashData(input);
                    break;
                case HashAlgorithmType.Sha256:
                    hashBytes = SHA256.HashData(input);
                    break;
                case HashAlgorithmType.Sha512:
                    hashBytes = SHA512.HashData(input);
                    break;

                default:
                    throw new ArgumentException("Unsupported algorithm");
            }

            // Lowercase hex, two characters per byte: 32 for MD5, 64 for SHA-256.
            return string.Concat(hashBytes.Select(x => x.ToString("x2")));
        }

        private static HashAlgorithmType ParseDigestAlgorithmType(string algorithm)
        {
            // e.g. "SHA-256" or "SHA-256-sess"
            if (algorithm.StartsWith("SHA-256", StringComparison.OrdinalIgnoreCase) ||
                algorithm.StartsWith("SHA256", StringComparison.OrdinalIgnoreCase))
            {
                return HashAlgorithmType.Sha256;
            }
            // e.g. "SHA-512-256" or "SHA-512-256-sess"
            else if (algorithm.StartsWith("SHA512-256", StringComparison.OrdinalIgnoreCase))
            {
                return HashAlgorithmType.Sha512;
            }
            // e.g. "MD5" or "MD5-sess"
            else
            {
                return HashAlgorithmType.Md5;
            }
        }

        /// <summary>
        /// Inclusive 200–299 range, e.g. 204 is true and 304 is false.
        /// </summary>
        public static bool IsSuccessStatusCode(this HttpStatusCode statusCode)
        {
            var code = (int)statusCode;
            return code >= 200 && code <= 299;
        }
    }
}
