/*
 * Builds a pluggable service that makes the host accept bearer JWTs only if they match the
 * configured audience and are signed by the key of a configured X.509 certificate. When services
 * are registered, it reads the AuthorizationConfiguration section, builds that certificate through
 * the configuration extensions, and copies only the authority into the options pattern. When the
 * application is set up, it adds the authentication middleware before the authorization
 * middleware, so the caller's identity is known before authorization policies run.
 */
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Dratavo.CloudLink.Broker.Abstractions;
using Dratavo.NetCore.Web;
using System;

namespace Dratavo.CloudLink.Broker.Authorization
{
    internal static class AuthorizationStartup
    {
        public static IPluggableService Create()
        {
            return new PluggableServiceBuilder()
                .WithServices((context, services) =>
                {
                    var configuration = context.Configuration.GetSection("AuthorizationConfiguration").Get<AuthorizationConfiguration>();
                    // A temporary provider is built here so the extensions can be used during
                    // registration. ConfigurationExtensions must already be registered, or the
                    // null-forgiving dereference on the next line throws.
                    var extensions = services.BuildServiceProvider().GetService<Abstractions.ConfigurationExtensions>();
                    var certificate = extensions!.ToX509Certificate(configuration!.TokenSignatureValidationCertificate);

                    services.Configure<AuthorizationConfiguration>(s =>
                    {
                        s.Authority = configuration.Authority;
                    });

                    services
                    .AddAuthorization()
                    .AddAuthentication("Bearer")
                    .AddJwtBearer("Bearer", options =>
                    {
                        // Issuer and actor are not checked. Audience is checked, the signature is
                        // checked against the certificate key, and lifetime is checked by the
                        // custom validator below.
                        options.TokenValidationParameters = new TokenValidationParameters
                        {
                            ValidateAudience = true,
                            ValidAudience = configuration.Audience,
                            ValidateIssuer = false,
                            ValidateActor = false,
                            ValidateLifetime = true,
                            LifetimeValidator = LifetimeValidator,
                            IssuerSigningKey = new X509SecurityKey(certificate!),
                        };
                        options.Audience = configuration.Audience;
                        options.RequireHttpsMetadata = false;
                    });
                })
                .WithApplication((context, app) =>
                {
                    app.UseAuthentication();
                    app.UseAuthorization();
                }).Build();
        }

        /// <summary>
        /// Accepts a token only when it has an expiry later than the current UTC time, and
        /// notBefore is ignored. Example: an expiry one minute ahead returns true, one second ago
        /// returns false, and no expiry returns false.
        /// </summary>
        private static bool LifetimeValidator(DateTime? notBefore, DateTime? expires, Microsoft.IdentityModel.Tokens.SecurityToken token, TokenValidationParameters @params)
        {
            if (expires.HasValue)
            {
                if (expires > DateTime.UtcNow)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
