/*
 * Issues a signed JWT and caches it, and supplies the keys used to validate incoming tokens. Two
 * reader-writer locks split the state: signingKeyLocker guards the signing credentials and the
 * validation keys, and tokenLocker guards the cached token and its cache expiry.
 * InitializeTokenProducer must run before GenerateJwtToken, or reading the credentials throws.
 * Until InitializeTokenConsumer runs, IssuerSigningKeyResolver returns no keys.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Microsoft.IdentityModel.Tokens;
using Serilog;

namespace Dratavo.Connect.Common.Jwt;

public class FsJwtService : IFsJwtService
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// NoRecursion makes re-entering a lock on the same thread throw. GenerateJwtToken holds
    /// tokenLocker while it takes this lock, and nothing here nests them the other way.
    /// </summary>
    private readonly ReaderWriterLockSlim signingKeyLocker = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
    private readonly ReaderWriterLockSlim tokenLocker = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
    private SigningCredentials signingCredentialsThreadUnsafe;
    private IEnumerable<SecurityKey> signingKeyThreadUnsafe;
    private string currentToken;
    /// <summary>
    /// The default value is DateTimeOffset.MinValue, so any current time counts as expired.
    /// </summary>
    private DateTimeOffset expirationTime;
    /// <summary>
    /// Tokens are issued for this many minutes, but they are cached for one minute less.
    /// </summary>
    private const int tokenLifetimeMin = 5;

    public void InitializeTokenProducer(X509Certificate2 certificate)
    {
        // This check runs before the try so that the catch block can read certificate.Thumbprint
        // without a null dereference.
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
                // Only the signing credentials are set here; the validation key comes from
                // InitializeTokenConsumer.
                signingCredentialsThreadUnsafe = new X509SigningCredentials(certificate);
            }
            finally
            {
                signingKeyLocker.ExitWriteLock();
            }

            // invalidate current cached JWT token
            tokenLocker.EnterWriteLock();
            // The cache is cleared after the credentials are swapped, so the next GenerateJwtToken
            // signs with the new certificate instead of returning a token signed by the old one.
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
        catch (Exception e)
        {
            Log.Fatal(e,
                "Failed to build Api token encryption certificate from: Thumbprint = {CertificateThumbprint}, SerialNumber = {CertificateSerialNumber}",
                certificate.Thumbprint, certificate.SerialNumber);
            throw;
        }
    }

    /// <summary>
    /// Sets the key that IssuerSigningKeyResolver hands to token validation.
    /// </summary>
    public void InitializeTokenConsumer(X509Certificate2 certificate)
    {
        signingKeyLocker.EnterWriteLock();
        try
        {
            // This replaces the whole key set with a single key, so a second call drops the
            // previous certificate's key.
            signingKeyThreadUnsafe = [new X509SecurityKey(certificate)];
        }
        finally
        {
            signingKeyLocker.ExitWriteLock();
        }
    }

    public IEnumerable<SecurityKey> IssuerSigningKeyResolver(string token, SecurityToken securityToken, string kid, TokenValidationParameters validationParameters)
    {
        signingKeyLocker.EnterReadLock();
        try
        {
            // When InitializeTokenConsumer has not run, an empty set is returned, so token
            // validation finds no matching key.
            return signingKeyThreadUnsafe ?? Array.Empty<SecurityKey>();
        }
        finally
        {
            signingKeyLocker.ExitReadLock();
        }
    }

    public string GenerateJwtToken()
    {
        string jwt = null;
        bool refreshCache = false;

        // The read lock is the fast path: callers can share it while the cached token is still
        // valid.
        tokenLocker.EnterReadLock();

        // This time is captured once and reused in the recheck under the write lock.
        var now = DateTimeOffset.UtcNow;
        try
        {
            if (currentToken == null || now >= expirationTime)
            {
                refreshCache = true;
            }
            else
            {
                jwt = currentToken;
            }
        }
        finally
        {
            tokenLocker.ExitReadLock();
        }

        if (refreshCache)
        {
            // The read lock has already been released, because NoRecursion cannot upgrade it to a
            // write lock. Another thread may refresh in the gap, so the condition is tested again.
            tokenLocker.EnterWriteLock();
            try
            {
                if (currentToken == null || now >= expirationTime)
                {
                    var tokenHandler = new JwtSecurityTokenHandler();
                    // SigningCredentialsThreadSafe throws if InitializeTokenProducer has not run.
                    // The finally block still releases the write lock.
                    SecurityToken tkn = tokenHandler.CreateToken(new SecurityTokenDescriptor
                    {
                        Expires = DateTime.UtcNow.AddMinutes(tokenLifetimeMin),
                        SigningCredentials = SigningCredentialsThreadSafe
                    });
                    jwt = tokenHandler.WriteToken(tkn);
                }

                if (!string.IsNullOrEmpty(jwt))
                {
                    currentToken = jwt;
                    // For example, a token created at 10:00 expires at 10:05 but is cached only
                    // until 10:04, so a returned token has about a minute left.
                    expirationTime = DateTimeOffset.UtcNow.AddMinutes(tokenLifetimeMin - 1);
                }

                jwt ??= currentToken;
            }
            finally
            {
                tokenLocker.ExitWriteLock();
            }
        }
        // When another thread refreshed first, this returns the token that thread cached.
        return jwt ?? "";
    }

    private SigningCredentials SigningCredentialsThreadSafe
    {
        get
        {
            signingKeyLocker.EnterReadLock();
            try
            {
                if (signingCredentialsThreadUnsafe == null)
                {
                    throw new Exception("JwtService is not initialized");
                }

                return signingCredentialsThreadUnsafe;
            }
            finally
            {
                signingKeyLocker.ExitReadLock();
            }
        }
    }
}
