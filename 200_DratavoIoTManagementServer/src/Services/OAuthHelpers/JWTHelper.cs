/*
 * Issues and validates RS256-signed JSON Web Tokens using an RSA key held in a named machine key
 * container. Both makeToken and parseToken open the key from the container named in one shared
 * static field, so SetRsaKeyContainerName should run before either is called. makeToken adds the
 * user id claim and signs; parseToken checks signature and lifetime, then rebuilds the user id,
 * local-user flag and permissions into a TokenUser. Validation failures are logged rather than
 * thrown, and IsValid is only set after every step succeeds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Claims;
using log4net;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using RSACryptoServiceProvider = System.Security.Cryptography.RSACryptoServiceProvider;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;


namespace Dratavo.IoT.ManagementServer.Services.OAuthHelpers
{
    public static class JWTHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Shared by every caller in the process; each call reads it when it builds its RsaKey.
        /// </summary>
        private static string rsaKeyContainerName = "";

        /// <summary>
        /// Takes effect for all later makeToken and parseToken calls, process-wide.
        /// </summary>
        public static void SetRsaKeyContainerName(string name)
        {
            rsaKeyContainerName = name;
        }

        /// <summary>
        /// Appends the UserId claim to the caller's own list, so reusing one list across calls adds
        /// the claim again. A lifetimeSeconds of 3600 sets the expiry one hour after the current
        /// UTC time.
        /// </summary>
        public static string makeToken(int userId, List<Claim> claims, int lifetimeSeconds)
        {
            claims.Add(new Claim(ClaimName.UserId.ToString(), userId.ToString()));

            // The key is reopened from the container on every call rather than cached.
            var rsa = new RsaKey(rsaKeyContainerName);

            var creds = new SigningCredentials(new RsaSecurityKey(rsa.AsymmetricKey), SecurityAlgorithms.RsaSha256Signature, SecurityAlgorithms.Sha256Digest);

            // Issuer and audience are fixed strings that parseToken does not check.
            var token = new JwtSecurityToken(
                        issuer: "issuer",
                        audience: "audid",
                        claims: claims,
                        notBefore: DateTime.UtcNow,
                        expires: (DateTime.UtcNow).AddSeconds(lifetimeSeconds),
                        signingCredentials: creds
                        );

            
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        public static TokenUser parseToken(String jwt)
        {
            TokenUser decoded = new TokenUser();
            JwtSecurityTokenHandler handler = new JwtSecurityTokenHandler();
            // Keeps claim types exactly as written, so the ClaimName lookups below match the names
            // makeToken wrote.
            handler.MapInboundClaims = false;
            var rsa = new RsaKey(rsaKeyContainerName);

            // Only the signing key and lifetime are checked; a zero ClockSkew removes the
            // library's default tolerance, so a token is rejected the moment its expiry passes.
            var validationParmas = new TokenValidationParameters
            {
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = new RsaSecurityKey(rsa.AsymmetricKey),
                RequireAudience = false,
                ValidateAudience = false,
                ValidateIssuer = false,
                ClockSkew = TimeSpan.Zero//expire locally. 
            };
            try
            {
                var claimsPrincipal = handler.ValidateToken(jwt, validationParmas, out SecurityToken validatedToken);
                decoded.Claims = claimsPrincipal.Claims.ToList();
                // A token with no Permissions claim makes FirstOrDefault return null and .Value
                // throw, which the general catch logs, leaving the token invalid.
                var permisisons = JsonConvert.DeserializeObject<Dictionary<PermissionTypes, FunctionPermissions>>(decoded.Claims.Where(x => x.Type == ClaimName.Permissions.ToString()).FirstOrDefault().Value);
                decoded.Permissions = new ReadOnlyDictionary<PermissionTypes, FunctionPermissions>(permisisons);

                // Only the exact, case-sensitive value "true" marks the user as local.
                if (decoded.Claims.Where(x => x.Type == ClaimName.LocalUser.ToString() && x.Value == "true").Any())
                {
                    decoded.IsLocal = true;
                }
                decoded.UserId = Convert.ToInt32(decoded.Claims.Where(x => x.Type == ClaimName.UserId.ToString()).FirstOrDefault().Value);
                // Set last, so an exception in any earlier step leaves the token unmarked as
                // valid.
                decoded.IsValid = true;
            }
            catch (SecurityTokenInvalidSignatureException e)
            {
                Log.Warn("token signature invalid", e);
                
            }
            catch (SecurityTokenExpiredException)
            {
                // The expired token is read without validation, so Claims and IsLocal are filled
                // in, but UserId, Permissions and IsValid are not.
                Log.Info("token expired");
                var t = handler.ReadJwtToken(jwt);
                decoded.Claims = t.Claims.ToList();
                if (decoded.Claims.Where(x => x.Type == ClaimName.LocalUser.ToString() && x.Value == "true").Any())
                {
                    decoded.IsLocal = true;
                }
            }
            catch (Exception e)
            {
                Log.Warn("token exception", e);
            }
            return decoded;
        }

    }

    /// <summary>
    /// Wraps an RSACryptoServiceProvider whose key persists in a CSP key container.
    /// </summary>
    class RsaKey
    {
        /// <summary>
        /// Generates a fresh key and asks the provider to keep it persisted.
        /// </summary>
        public RsaKey()
        {
            //creates new key
            AsymmetricKey = new RSACryptoServiceProvider { PersistKeyInCsp = true };
        }
        /// <summary>
        /// Opens the named container in the machine store, so every account on the machine shares
        /// the same key. KeyNumber 1 selects the exchange key pair.
        /// </summary>
        public RsaKey(string keyContainerName)
        {
            var csp = new System.Security.Cryptography.CspParameters();
            csp.KeyContainerName = keyContainerName;
            csp.Flags = System.Security.Cryptography.CspProviderFlags.UseMachineKeyStore;
            csp.KeyNumber = 1;
            
            // Grants the account running this process full control over the container key.
            var rule = new System.Security.AccessControl.CryptoKeyAccessRule(System.Security.Principal.WindowsIdentity.GetCurrent().User, System.Security.AccessControl.CryptoKeyRights.FullControl, System.Security.AccessControl.AccessControlType.Allow);
            
            // A fresh security descriptor, so the only rule set here is the one granting the
            // current account full control.
            csp.CryptoKeySecurity = new System.Security.AccessControl.CryptoKeySecurity();
            
            csp.CryptoKeySecurity.SetAccessRule(rule);
            AsymmetricKey = new RSACryptoServiceProvider(3072,csp){ PersistKeyInCsp = true };
        }
        public RSACryptoServiceProvider AsymmetricKey { get; set; }
        
    }
}
