/*
 * Creates a new client entry from a random 42-byte secret, a random 64-byte salt and a 32-digit
 * hex GUID as the id, with the secret and salt both Base64Url-encoded. The entry stores only the
 * PBKDF2-SHA256 hash of the encoded secret, computed over 10000 iterations. The encoded secret
 * itself is returned next to the entry to the caller.
 */
using Microsoft.IdentityModel.Tokens;
using Dratavo.CloudLink.Common;
using Dratavo.CloudLink.Common.Config;
using System;
using System.Security.Cryptography;

namespace Dratavo.CloudLink.Administration
{
    public sealed class ClientConfigurationFactory : IClientConfigurationFactory
    {
        private const int SecretLength = 42;
        public const int SaltSize = 64;

        /// <summary>
        /// Get an instance of <see cref="ClientConfigurationEntry"/> for Agent connecting to CloudLink.
        /// </summary>
        /// <param name="clientName">Unique name for the client.</param>
        /// <returns>Tuple of client configuration entry and raw secret.</returns>
        public Tuple<ClientConfigurationEntry, string> Create(string clientName)
        {
            if (string.IsNullOrWhiteSpace(clientName))
            {
                throw new ArgumentException("clientName");
            }

            var random = new RNGCryptoServiceProvider();
            var secret = new byte[SecretLength];
            random.GetBytes(secret);

            // 42 bytes encode to 56 Base64Url characters with no padding, and it is this string,
            // not the raw bytes, that gets hashed.
            var base64UrlEncodedSecret = Base64UrlEncoder.Encode(secret);
            var base64UrlEncodedSalt = Base64UrlEncoder.Encode(BouncyCastleHashing.CreateSalt(SaltSize));

            return new Tuple<ClientConfigurationEntry, string>
            (
                new ClientConfigurationEntry(clientName, Guid.NewGuid().ToString("N"), BouncyCastleHashing.PBKDF2_SHA256_GetHash(base64UrlEncodedSecret, base64UrlEncodedSalt, 10000, SecretLength), base64UrlEncodedSalt), 
                base64UrlEncodedSecret
            );
        }
    }
}
