/*
 * Mints short-lived JWTs signed with an X.509 certificate and caches the latest one, so callers
 * share it until shortly before it expires. InitializeTokenProducer must succeed before
 * GenerateJwtToken; until then there are no signing credentials and generation throws. Two
 * reader-writer locks guard separate state: one covers the signing credentials and key list, the
 * other the cached token and its refresh time. GenerateJwtToken takes the signing read lock while
 * holding the token write lock. Initialization never holds both locks, so the order is always
 * token then signing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Microsoft.IdentityModel.Tokens;
using Serilog;

namespace Dratavo.IoT.Common.Jwt
{
    public class FsJwtService : IFsJwtService
    {
        private static ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// NoRecursion makes re-entering either lock on the same thread throw instead of blocking,
        /// so no method may call another that takes a lock it already holds.
        /// </summary>
        private readonly ReaderWriterLockSlim signingKeyLocker = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        private readonly ReaderWriterLockSlim tokenLocker = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        private IEnumerable<SecurityKey> signingKeyThreadUnsafe;
        private SigningCredentials signingCredentialsThreadUnsafe;
        private string currentToken;
        private DateTimeOffset expirationTime;
        /// <summary>
        /// In minutes. Tokens expire this long after minting, and the cache is renewed one minute
        /// earlier.
        /// </summary>
        private const int tokenLifetimeMin = 5;

        // Must run once per process within a throw guard
        public void InitializeTokenProducer(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                Log.Fatal("Failed to initialize FsJwtService - Api token encryption certificate is not defined");
                throw new Exception("Api token encryption certificate is not defined");
            }

            try
            {
                signingKeyLocker.EnterWriteLock();
                try
                {
                    signingCredentialsThreadUnsafe = new X509SigningCredentials(certificate);
                }
                finally
                {
                    signingKeyLocker.ExitWriteLock();
                }
                // Clearing the cache after swapping credentials forces the next GenerateJwtToken
                // to sign a fresh token with the new certificate, rather than hand out one signed
                // by the old certificate.
                tokenLocker.EnterWriteLock();
                try
                {
                    currentToken = null;
                    expirationTime = new DateTimeOffset();
                }
                finally
                {
                    tokenLocker.ExitWriteLock();
                }
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Failed to build Api token encryption certificate from: Thumbprint = {CertificateThumbprint}, SerialNumber = {CertificateSerialNumber}",
                    certificate.Thumbprint, certificate.SerialNumber);
                // Rethrows after logging, so the caller sees the original exception and stack.
                throw;
            }
        }

        public IEnumerable<SecurityKey> IssuerSigningKeyResolver(string token, SecurityToken securityToken, string kid, TokenValidationParameters validationParameters)
        {
            signingKeyLocker.EnterReadLock();
            try
            {
                // Returns an empty sequence rather than null while no key list is set.
                return signingKeyThreadUnsafe ?? Array.Empty<SecurityKey>();
            }
            finally
            {
                signingKeyLocker.ExitReadLock();
            }
        }


        public string GenerateJwtToken()
        {
            var token = (string)null;
            var needWriteAccess = false;

            tokenLocker.EnterReadLock();
            // The same instant is reused for the re-check under the write lock, so both checks
            // compare against one timestamp.
            var now = DateTimeOffset.UtcNow;
            try
            {
                if (currentToken == null || now >= expirationTime)
                {
                    needWriteAccess = true;
                }
                else
                {
                    token = currentToken;
                }
            }
            finally
            {
                tokenLocker.ExitReadLock();
            }
            if (needWriteAccess)
            {
                // Several threads may pass the read check at once. Only the first to get the write
                // lock rebuilds the token; the others then find an expiration time later than
                // their captured now.
                tokenLocker.EnterWriteLock();
                try
                {
                    if (currentToken == null || now >= expirationTime)
                    {
                        var tokenDescriptor = new SecurityTokenDescriptor
                        {
                            Expires = DateTime.UtcNow.AddMinutes(tokenLifetimeMin),
                            SigningCredentials = SigningCredentialsThreadSafe
                        };
                        var tokenHandler = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler();
                        var securityToken = tokenHandler.CreateToken(tokenDescriptor);
                        token = tokenHandler.WriteToken(securityToken);
                    }
                    // When another thread already refreshed the token, token is null here. The
                    // cache is then left as is, and the cached token is returned.
                    if (!string.IsNullOrEmpty(token))
                    {
                        currentToken = token;
                        // This should really be measured from issuance utc, token expiration time should be the appropriate place for consumers to determine
                        // if they are up to date. https://auth0.com/docs/tokens/concepts/jwt-claims
                        expirationTime = DateTimeOffset.UtcNow.AddMinutes(tokenLifetimeMin - 1);
                    }
                    token = currentToken;
                }
                finally
                {
                    tokenLocker.ExitWriteLock();
                }
            }
            // Callers get an empty string, never null.
            return token ?? "";
        }

        private SigningCredentials SigningCredentialsThreadSafe
        {
            get
            {
                signingKeyLocker.EnterReadLock();
                try
                {
                    // Reached through GenerateJwtToken when InitializeTokenProducer has not
                    // succeeded. The finally blocks still release this read lock and the caller's
                    // token write lock.
                    if (signingCredentialsThreadUnsafe == null) { throw new Exception("JwtService is not initialized"); }
                    return signingCredentialsThreadUnsafe;
                }
                finally
                {
                    signingKeyLocker.ExitReadLock();
                }
            }
        }
    }
}
