/*
 * Authenticates requests with HTTP Basic credentials checked against a single configured user. The
 * constructor reads the "AppSettings" configuration section and gets that user from
 * User.GetInstance, passing the encryption utility. HandleAuthenticateAsync decodes the header and
 * compares the name and password with the user's. Only after the credentials match does it require
 * HTTPS. On success it issues a ticket whose principal carries one name claim under this handler's
 * scheme.
 */
using System;
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Simulators.Common.GenericSim;
using Dratavo.Connect.Simulators.GenericThermal.Config;
using Dratavo.Connect.Simulators.GenericThermal.Models;

namespace Dratavo.Connect.Simulators.GenericThermal.Helpers{
    /// <summary>
    /// Each instance loads the settings and user once, in its constructor, and reuses them for
    /// every request it authenticates.
    /// </summary>
    public class BasicAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        private readonly User userInstance;
        private AppSettings Settings;
        public BasicAuthenticationHandler(
            IOptionsMonitor<AuthenticationSchemeOptions> options,
            UrlEncoder encoder, ILoggerFactory logger,
            ISystemClock clock, IConfiguration configuration, IConfigEncryptionUtility encryptionUtility)
            : base(options, logger, encoder, clock)
        {
            Settings = configuration.GetSection("AppSettings").Get<AppSettings>();
            userInstance = User.GetInstance(Settings, encryptionUtility);
        }
        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            string username = string.Empty;
            string password = string.Empty;
            if (!Request.Headers.ContainsKey("Authorization"))
            {
                return Task.FromResult(AuthenticateResult.Fail("Missing Authorization Header"));
            }

            try
            {
                var authHeader = System.Net.Http.Headers.AuthenticationHeaderValue.Parse(Request.Headers["Authorization"]);
                // A header with no parameter, such as a bare "Basic", or one that is not valid
                // base64 throws here. The catch below turns that into the "Invalid Authorization
                // Header" failure.
                var credentialBytes = Convert.FromBase64String(authHeader.Parameter);
                // The count of 2 splits only at the first colon, so "admin:a:b" gives the name
                // "admin" and the password "a:b". Without any colon, credentials[1] throws and the
                // catch handles it.
                var credentials = Encoding.UTF8.GetString(credentialBytes).Split(new[] { ':' }, 2);
                username = credentials[0];
                password = credentials[1];
                if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
                {
                    return Task.FromResult(AuthenticateResult.Fail("Blank Username or Password"));
                }
            }
            catch
            {
                return Task.FromResult(AuthenticateResult.Fail("Invalid Authorization Header"));
            }
            // string.Equals is ordinal and case-sensitive, so "Admin" does not match "admin".
            if (!string.Equals(username, userInstance.GetUserName()) || !string.Equals(password, userInstance.GetPassword()))
            {
                return Task.FromResult(AuthenticateResult.Fail("Invalid Username or Password"));
            }
            else if (!Context.Request.IsHttps)
            {
                // Because this check follows the credential check, a request over plain HTTP with
                // wrong credentials gets the credential failure, not this one.
                return Task.FromResult(AuthenticateResult.Fail("Need to use HTTPS"));
            }
            var claims = new[] { new Claim(ClaimTypes.Name, userInstance.GetUserName()) };
            var identity = new ClaimsIdentity(claims, Scheme.Name);
            var principal = new ClaimsPrincipal(identity);
            var ticket = new AuthenticationTicket(principal, Scheme.Name);
            return Task.FromResult(AuthenticateResult.Success(ticket));
        }
    }
}
