/*
 * Derives a cache key for LDAP connection settings. The key is a SHA-256 hash of the settings'
 * JSON form with the password blanked, encoded as base64url.
 */
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices;
using System;
using System.Security.Cryptography;
using System.Text;

namespace Dratavo.CloudLink.Services.Api.Services.Implementation
{
    internal class LdapConnectionHashProvider : ILdapConnectionHashProvider
    {
        public string GetHash(LdapConnectionInfo ldapConnectionInfo)
        {
            if (ldapConnectionInfo == null)
            {
                throw new ArgumentNullException(nameof(ldapConnectionInfo));
            }

            // Leaving the password out means that settings differing only in password get the same
            // key.
            var serializedData = SerializeWithoutPassword(ldapConnectionInfo);

            using (var hasher = SHA256.Create())
            {
                return Base64UrlEncoder.Encode(hasher.ComputeHash(Encoding.UTF8.GetBytes(serializedData)));
            }
        }

        /// <summary>
        /// Temporarily sets the password on the caller's object to an empty string and restores it
        /// in finally, even if serialization throws. A null password is left as null, so it hashes
        /// differently from any non-null password.
        /// </summary>
        private static string SerializeWithoutPassword(LdapConnectionInfo ldapConnectionInfo)
        {
            var password = ldapConnectionInfo.UserCredential?.Password;

            try
            {
                if (password != null && ldapConnectionInfo.UserCredential != null)
                {
                    ldapConnectionInfo.UserCredential.Password = string.Empty;
                }

                return JsonConvert.SerializeObject(ldapConnectionInfo);
            }
            finally
            {
                if (password != null && ldapConnectionInfo.UserCredential != null)
                {
                    ldapConnectionInfo.UserCredential.Password = password;
                }
            }
        }
    }
}
