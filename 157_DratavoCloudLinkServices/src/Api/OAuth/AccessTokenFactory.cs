using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using Dratavo.CloudLink.Common;
using Dratavo.CloudLink.Common.Config;
using Microsoft.IdentityModel.Tokens;

namespace Dratavo.CloudLink.Services.Api.OAuth
{
    /// <summary>
    /// Provides service for generating valid access tokens during authentication process.
    /// </summary>
    public sealed class AccessTokenFactory
    {
        /// <summary>
        /// Minutes by which the not-before time is moved into the past, so a validator whose clock
        /// runs slightly behind this server still accepts a freshly issued token.
        /// </summary>
        private const int TokenGracePeriodMin = 5;
        private readonly IAppConfigReader _appConfig;
        private readonly ITimeSupplier _timeSupplier;

        /// <summary>
        /// Creates instance of <see cref="AccessTokenFactory"/> with specified configuration and validity period.
        /// </summary>
        /// <param name="appConfig">Application wide configuration reader.</param>
        /// <param name="timeSupplier">Server time supplier.</param>
        public AccessTokenFactory(IAppConfigReader appConfig, ITimeSupplier timeSupplier)
        {
            _appConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
            _timeSupplier = timeSupplier ?? throw new ArgumentNullException(nameof(timeSupplier));
        }

        /// <summary>
        /// Creates a JWT token specific for service authentication.
        /// </summary>
        public string CreateServiceToken(string clientId)
        {
            if (string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentException(nameof(clientId));
            }

            // The principal_type claim separates service tokens from user tokens.
            var claims = new Dictionary<string, string>
            {
                {OauthConstants.ClientId, clientId},
#pragma warning disable S2068 // No hard-coded passwords
                {OauthConstants.PrincipalType, OauthConstants.PrincipalTypeService},
#pragma warning restore S2068 // No hard-coded passwords
            };

            // The API token validity period from configuration is read as milliseconds by
            // CreateToken.
            return CreateToken(claims, _appConfig.GetApiTokenValidityPeriod());
        }

        /// <summary>
        /// Creates a JWT token specific for user authentication.
        /// </summary>
        public string CreateUserToken(string clientId, string userName, string email, string upn)
        {
            if (string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentException(nameof(clientId));
            }

            if (string.IsNullOrWhiteSpace(userName))
            {
                throw new ArgumentException(nameof(userName));
            }

            // Email is not checked and may be null; userName and upn must both be present.
            if (string.IsNullOrWhiteSpace(upn))
            {
                throw new ArgumentException(nameof(upn));
            }

            var claims = new Dictionary<string, string>
            {
                {OauthConstants.ClientId, clientId},
                {OauthConstants.Name, userName},
                {OauthConstants.Email, email ?? string.Empty },
                {OauthConstants.UserPrincipalName, upn},
#pragma warning disable S2068 // No hard-coded passwords
                {OauthConstants.PrincipalType, OauthConstants.PrincipalTypeUser}
#pragma warning restore S2068 // No hard-coded passwords
            };

            return CreateToken(claims, _appConfig.GetUserTokenValidityPeriod());
        }

        /// <summary>
        /// The validity period is in milliseconds. For example, 3600000 gives a token valid from
        /// five minutes before now until one hour after now.
        /// </summary>
        private string CreateToken(Dictionary<string, string> claims, double validityPeriodMilliseconds)
        {
            var certificate = _appConfig.GetSigningCertificate();
            var now = _timeSupplier.GetUtcNow();
            // The issuer is the subject name of the signing certificate, so replacing the
            // certificate changes the issuer that validators have to expect.
            var jwt = new JwtSecurityToken(
                certificate.SubjectName.Name,
                _appConfig.GetAudience(),
                claims.Select(pair => new Claim(pair.Key, pair.Value)),
                now - TimeSpan.FromMinutes(TokenGracePeriodMin),
                now + TimeSpan.FromMilliseconds(validityPeriodMilliseconds),
                OauthUtils.GetSigningCredentials(certificate));

            return new JwtSecurityTokenHandler().WriteToken(jwt);
        }

        /// <summary>
        /// Returns validity period for client tokens.
        /// </summary>
        /// <returns>
        /// The <see cref="double"/> value of validity period. 
        /// </returns>
        public double GetClientTokenExpirationTime() => _appConfig.GetApiTokenValidityPeriod();

        /// <summary>
        /// Returns validity period for user tokens.
        /// </summary>
        /// <returns>
        /// The <see cref="double"/> value of validity period. 
        /// </returns>
        public double GetUserTokenExpirationTime() => _appConfig.GetUserTokenValidityPeriod();
    }
}
