/*
 * Issues and validates the service's JWTs using a single certificate that serves as both the
 * signing key and the encryption key. InitializeAsync or SetSigningCertificate must run first,
 * because they fill in the credential fields that token creation, key resolution and export read.
 * A ReaderWriterLockSlim guards those fields, so a certificate can be swapped while other threads
 * create tokens, validate them or export the certificate. CreateClaims and BuildTokenUser are
 * mirror images: claims written for a TokenUser are read back into one by ReadJwtAsync after
 * validation succeeds.
 */
using System.Reflection;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.IdentityModel.JsonWebTokens;
using Serilog;
using Dratavo.Connect.ManagementServer.Services.Certificate;
using Dratavo.Connect.ManagementServer.Services.OAuthHelpers;
using Microsoft.IdentityModel.Tokens;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.HealthCheck;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Service for creating and reading JWTs.
/// </summary>
public class JwtService : IJwtService
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
    /// <summary>
    /// One handler is shared by creation and validation across all callers.
    /// </summary>
    private readonly JsonWebTokenHandler jsonWebTokenHandler = new();
    /// <summary>
    /// Guards signingCert, signingCredentials, encryptingCredentials and signingKeys, which
    /// SetSigningCertificate replaces together under the write lock.
    /// </summary>
    private readonly ReaderWriterLockSlim signCertLocker = new();

    private readonly TokenValidationParameters jwtTokenValidationParameters;

    private X509Certificate2 signingCert;

    private X509SigningCredentials signingCredentials;

    private X509EncryptingCredentials encryptingCredentials;

    private IEnumerable<SecurityKey> signingKeys;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="msCertificateAccessorService">MS certificate accessor</param>
    public JwtService(IMsCertificateAccessorService msCertificateAccessorService)
    {
        MsCertificateAccessorService = msCertificateAccessorService;

        // Issuer and audience are not checked, but lifetime and signing key are. The key comes
        // from ResolveIssuerSigningKeys at validation time, so a certificate swap takes effect
        // without rebuilding these parameters.
        jwtTokenValidationParameters = new TokenValidationParameters
        {
            ValidateIssuer = false,
            ValidateAudience = false,
            ValidateLifetime = true,
            ValidateIssuerSigningKey = true,
            IssuerSigningKeyResolver = ResolveIssuerSigningKeys
        };
    }

    private IMsCertificateAccessorService MsCertificateAccessorService { get; }

    /// <summary>
    /// Initialize the service.
    /// </summary>
    public async Task InitializeAsync()
    {
        // Until this or SetSigningCertificate runs, the credential fields are unset.
        var cert = await MsCertificateAccessorService.FetchMsApiTokenSignCertificateAsync().ConfigureAwait(false);

        if (cert == null)
        {
            Log.Fatal("Cannot find MS API Token Signing Certificate");
            throw new Exception("Cannot find MS API Token Signing Certificate");
        }

        SetSigningCertificate(cert);
    }

    /// <summary>
    /// Assigns the supplied certificate for secure JWT operations. The certificate must have a private key.
    /// </summary>
    /// <param name="cert">The certificate to be used.</param>
    public void SetSigningCertificate(X509Certificate2 cert)
    {
        signCertLocker.EnterWriteLock();
        try
        {
            // The check runs before any field is assigned, so a rejected certificate leaves the
            // previous one fully in place.
            if (!cert.HasPrivateKey)
            {
                throw new InvalidOperationException("Certificate does not contain private key");
            }

            signingCredentials = new X509SigningCredentials(cert);
            // The same certificate also encrypts tokens, and ReadGenericJwtAsync decrypts with it,
            // which depends on the private key checked above.
            encryptingCredentials = new X509EncryptingCredentials(cert);
            // The list reference is replaced rather than mutated, so a list already returned by
            // ResolveIssuerSigningKeys is not changed underneath its caller.
            signingKeys = new List<SecurityKey> {signingCredentials.Key};
            signingCert = cert;

            Log.Information("Using cert to sign JWT token: Thumbprint={CertThumbprint} NotAfter={CertNotAfter}", cert.Thumbprint, cert.NotAfter);
        }
        finally
        {
            signCertLocker.ExitWriteLock();
        }
    }

    /// <summary>
    /// Create a JWT containing the specified data.
    /// </summary>
    /// <param name="tokenUser">The <see cref="TokenUser"/> containing necessary data to create the token.</param>
    /// <param name="subjectName">Embedded in the token (e.g. used by components to identify the caller).</param>
    /// <returns>The JWT.</returns>
    public string CreateJwt(TokenUser tokenUser, string subjectName = null)
    {
        // The subject defaults to the user id, or to the client id when the user id is 0. The
        // token expires at the user's ValidUntilUTC and is never encrypted on this path.
        var jwtTokenData = CreateClaims(tokenUser);
        return CreateJwt(
            claims: jwtTokenData,
            subjectName: subjectName ?? GetTokenSubjectName(tokenUser),
            tokenUser.ValidUntilUTC.UtcDateTime,
            false);
    }

    /// <summary>
    /// Create a JWT from the claims provided containing the specified subject name and expiration.
    /// </summary>
    /// <param name="claims">The JWT claims.</param>
    /// <param name="subjectName">The subject name.</param>
    /// <param name="expires">The expiration.</param>
    /// <param name="encrypt">Whether encryption will be used or not.</param>
    /// <returns>The JWT (in string form).</returns>
    public string CreateJwt(IDictionary<string, object> claims, string subjectName, DateTime? expires, bool encrypt)
    {
        // The subject name becomes the standard Name claim, next to the caller's custom claims.
        var claimsIdentity = new ClaimsIdentity(new[]
        {
            new Claim(ClaimTypes.Name, subjectName),
        });

        // Holding the read lock keeps signingCredentials and encryptingCredentials from the same
        // certificate, even if a swap is pending.
        signCertLocker.EnterReadLock();
        try
        {
            var securityTokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = claimsIdentity,
                Claims = claims,
                Expires = expires,
                NotBefore = DateTime.UtcNow,
                SigningCredentials = signingCredentials,
                EncryptingCredentials = encrypt ? encryptingCredentials : null
            };

            return jsonWebTokenHandler.CreateToken(securityTokenDescriptor);
        }
        finally
        {
            signCertLocker.ExitReadLock();
        }
    }

    /// <summary>
    /// Read the provided (potentially encrypted) generic JWT.
    /// </summary>
    /// <param name="jwt">The JWT.</param>
    /// <param name="decrypt">Whether to also decrypt.</param>
    /// <returns>Generated result.</returns>
    public async Task<JwtTokenData> ReadGenericJwtAsync(string jwt, bool decrypt)
    {
        TokenValidationParameters tokenValidationParameters;
        if (decrypt)
        {
            // A clone is used so the decryption key is added only for this call and does not leak
            // into the shared parameters used by ReadJwtAsync.
            tokenValidationParameters = jwtTokenValidationParameters.Clone();
            tokenValidationParameters.TokenDecryptionKey = new X509SecurityKey(signingCert);
        }
        else
        {
            tokenValidationParameters = jwtTokenValidationParameters;
        }

        // With zero skew, expiry is enforced to the second. In the non-decrypt branch this object
        // is the shared field, so the zero skew also stays set for later ReadJwtAsync calls.
        tokenValidationParameters.ClockSkew = TimeSpan.Zero;

        var result = await jsonWebTokenHandler.ValidateTokenAsync(jwt, tokenValidationParameters).ConfigureAwait(false);

        // On failure, the claims and expiry still come from the token as it was parsed before
        // validation failed, and the expiry is null if nothing could be parsed.
        return result.IsValid
            ? new JwtTokenData(
                Claims: result.Claims,
                IsValid: true,
                Exception: null,
                Expiration: result.SecurityToken?.ValidTo)
            : new JwtTokenData(
                Claims: result.Claims,
                IsValid: false,
                Exception: result.Exception,
                Expiration: result.TokenOnFailedValidation?.ValidTo);
    }

    /// <summary>
    /// Read the provided JWT.
    /// </summary>
    /// <param name="jwt">The JWT.</param>
    /// <returns>Generated result.</returns>
    public async Task<TokenUser> ReadJwtAsync(string jwt)
    {
        // Blank input returns an invalid user without calling the handler.
        if (string.IsNullOrWhiteSpace(jwt))
        {
            return TokenUser.BuildInvalidTokenUser();
        }

        var sessionJwtTokenResult = await jsonWebTokenHandler.ValidateTokenAsync(jwt, jwtTokenValidationParameters).ConfigureAwait(false);

        if (!sessionJwtTokenResult.IsValid)
        {
            if (sessionJwtTokenResult.Exception != null)
            {
                // A failed result may have no exception, in which case nothing is logged.
                Log.Error(sessionJwtTokenResult.Exception, "Fail to validate JWT token");
            }

            return TokenUser.BuildInvalidTokenUser();
        }

        return BuildTokenUser(sessionJwtTokenResult.Claims);
    }

    /// <inheritdoc />
    public byte[] GetSigningPublicCertBytes()
    {
        signCertLocker.EnterReadLock();
        try
        {
            // Cert content type exports only the public certificate. It is then PEM-wrapped and
            // returned as ASCII bytes.
            var exported = signingCert.Export(X509ContentType.Cert);
            var certChars = PemEncoding.Write("CERTIFICATE", exported);
            return System.Text.Encoding.ASCII.GetBytes(certChars);
        }
        finally
        {
            signCertLocker.ExitReadLock();
        }
    }

    /// <inheritdoc />
    public CertificateData GetSigningCertData()
    {
        signCertLocker.EnterReadLock();
        try
        {
            // Reports the current signing certificate's thumbprint and expiry, tagged as the MS
            // API token server certificate.
            return new CertificateData(signingCert.Thumbprint, ComponentType.AdminPortal, signingCert.NotAfter, CertificateType.server, Common.Certificate.Protocol.MsApiToken, ComponentType.ManagementServer, -1, false, false, null);
        }
        finally
        {
            signCertLocker.ExitReadLock();
        }
    }

    private IEnumerable<SecurityKey> ResolveIssuerSigningKeys(string token, SecurityToken securityToken, string kid, TokenValidationParameters validationParameters)
    {
        signCertLocker.EnterReadLock();
        try
        {
            // The kid argument is ignored and the current certificate's key is always offered, so
            // tokens signed by a previously set certificate stop validating after a swap.
            return signingKeys;
        }
        finally
        {
            signCertLocker.ExitReadLock();
        }
    }

    private static IDictionary<string, object> CreateClaims(TokenUser tokenUser)
    {
        // These seven keys must match the ones BuildTokenUser reads back. Renaming one on either
        // side makes every read fall into its catch.
        return new Dictionary<string, object>
        {
            {"userId", tokenUser.UserId},
            {"clientId", tokenUser.ClientId},
            {"isConnect", tokenUser.IsConnect},
            {"isLocal", tokenUser.IsLocal},
            {"isScim", tokenUser.IsScim},
            {"idpClaimNameIdentifier", tokenUser.IdpClaimNameIdentifier},
            {"idpClaimSessionIndex", tokenUser.IdpClaimSessionIndex}
        };
    }

    private static TokenUser BuildTokenUser(IDictionary<string, object> claims)
    {
        try
        {
            // "exp" and "iat" are epoch seconds added by the handler. A missing key or a value of
            // another type throws here or below, and the catch turns that into an invalid user.
            var expiration = EpochTime.DateTime((long)claims["exp"]);
            var issuance = EpochTime.DateTime((long)claims["iat"]);

            // The lifetime argument is 0 because the token's own issue and expiry times are set below.
            return new TokenUser((int)claims["userId"],
                                 (bool)claims["isLocal"],
                                 0)
            {
                ClientId = (string)claims["clientId"],
                IsScim = (bool)claims["isScim"],
                IsConnect = (bool)claims["isConnect"],
                IsValid = true,
                ValidUntilUTC = new(expiration),
                CreatedAtUTC = issuance,
                IdpClaimNameIdentifier = (string)claims["idpClaimNameIdentifier"],
                IdpClaimSessionIndex = (string)claims["idpClaimSessionIndex"]
            };
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to build token user");
            return TokenUser.BuildInvalidTokenUser();
        }
    }

    /// <summary>
    /// Example: UserId 42 gives "42", while UserId 0 falls back to ClientId.
    /// </summary>
    private static string GetTokenSubjectName(TokenUser tokenUser) => tokenUser.UserId == 0 ? tokenUser.ClientId : tokenUser.UserId.ToString();
}
