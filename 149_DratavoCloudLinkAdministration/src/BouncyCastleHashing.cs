using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;

namespace Dratavo.CloudLink.Common
{
    /// <summary>
    /// PBKDF2-HMAC-SHA256 hashing of client secrets and export passwords (also used by 157 to check client secrets).
    /// </summary>
    public static class BouncyCastleHashing
    {
        public static byte[] CreateSalt(int size)
        {
            return RandomNumberGenerator.GetBytes(size);
        }

        /// <summary>
        /// Derives <paramref name="length"/> bytes from the password and the salt text; returns them Base64Url encoded.
        /// </summary>
        public static string PBKDF2_SHA256_GetHash(string password, string salt, int iterations, int length)
        {
            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }

            var generator = new Pkcs5S2ParametersGenerator(new Sha256Digest());
            generator.Init(Encoding.UTF8.GetBytes(password), Encoding.UTF8.GetBytes(salt ?? string.Empty), iterations);
            var key = (KeyParameter)generator.GenerateDerivedMacParameters(length * 8);
            return Base64UrlEncoder.Encode(key.GetKey());
        }
    }
}
