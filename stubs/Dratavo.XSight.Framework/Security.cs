// Stand-in for Dratavo.XSight.Framework.Security (REST API configuration section, service tokens), not in this tree.
using System;
using System.Configuration;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;

namespace Dratavo.XSight.Framework.Security.Models
{
    /// <summary>
    /// One REST service: its name, base address and the server version it reports.
    /// </summary>
    public interface IRestApiConfig
    {
        string Name { get; }
        string BaseUri { get; }
        string Version { get; }
    }

    public class RestApiConfigElement : ConfigurationElement, IRestApiConfig
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name => (string)this["name"];

        [ConfigurationProperty("baseUri", IsRequired = true)]
        public string BaseUri => (string)this["baseUri"];

        [ConfigurationProperty("version", DefaultValue = "")]
        public string Version => (string)this["version"];
    }

    [ConfigurationCollection(typeof(RestApiConfigElement), AddItemName = "restApi")]
    public class RestApiConfigElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement() => new RestApiConfigElement();

        protected override object GetElementKey(ConfigurationElement element) => ((RestApiConfigElement)element).Name;

        public RestApiConfigElement Get(string name) => (RestApiConfigElement)BaseGet(name);
    }

    /// <summary>
    /// The "restApis" section: &lt;restApis&gt;&lt;apis&gt;&lt;restApi name=".." baseUri=".." /&gt;&lt;/apis&gt;&lt;/restApis&gt;.
    /// </summary>
    public class RestApiConfigCollection : ConfigurationSection
    {
        [ConfigurationProperty("apis", IsDefaultCollection = false)]
        public RestApiConfigElementCollection Apis => (RestApiConfigElementCollection)this["apis"];

        public IRestApiConfig GetConfig(string name) => Apis.Get(name);
    }
}

namespace Dratavo.XSight.Framework.Security.Clients
{
    public interface ITokenGenerator
    {
        string GenerateHelpDeskToken(ClaimsIdentity identity, params Claim[] additionalClaims);

        ClaimsIdentity GetIdentityFromToken(string token, bool validateLifetime);
    }

    /// <summary>
    /// Service tokens: JWTs signed with a shared HMAC key.
    /// </summary>
    public class TokenGenerator : ITokenGenerator
    {
        private readonly SymmetricSecurityKey key;
        private readonly string issuer;
        private readonly TimeSpan lifetime;

        public TokenGenerator(string signingKey, string issuer, TimeSpan lifetime)
        {
            key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(signingKey));
            this.issuer = issuer;
            this.lifetime = lifetime;
        }

        public string GenerateHelpDeskToken(ClaimsIdentity identity, params Claim[] additionalClaims)
        {
            var subject = new ClaimsIdentity(identity.Claims);
            subject.AddClaims(additionalClaims);
            var handler = new JwtSecurityTokenHandler();
            var token = handler.CreateJwtSecurityToken(issuer, issuer, subject, DateTime.UtcNow, DateTime.UtcNow.Add(lifetime),
                DateTime.UtcNow, new SigningCredentials(key, SecurityAlgorithms.HmacSha256));
            return handler.WriteToken(token);
        }

        public ClaimsIdentity GetIdentityFromToken(string token, bool validateLifetime)
        {
            var handler = new JwtSecurityTokenHandler { MapInboundClaims = false };
            var principal = handler.ValidateToken(token, new TokenValidationParameters
            {
                ValidIssuer = issuer,
                ValidAudience = issuer,
                IssuerSigningKey = key,
                ValidateLifetime = validateLifetime,
            }, out _);
            return (ClaimsIdentity)principal.Identity;
        }
    }
}
