// Stand-in for Dratavo.IdentityServer4 (IdentityServer4 4.x models): the client, resource and secret models the broker uses.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Dratavo.IdentityServer4.Models
{
    public class ApiScope
    {
        public ApiScope(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }

    public class ApiResource
    {
        public ApiResource(string name, IEnumerable<string> userClaims)
        {
            Name = name;
            UserClaims = new List<string>(userClaims ?? Array.Empty<string>());
        }

        public string Name { get; set; }

        public ICollection<string> UserClaims { get; set; }
    }

    /// <summary>
    /// A secret as stored: the base64 SHA-256 of the plain secret.
    /// </summary>
    public class Secret
    {
        public Secret(string value)
        {
            Value = value;
        }

        public string Value { get; set; }
    }

    public class ClientClaim
    {
        public ClientClaim(string type, string value)
        {
            Type = type;
            Value = value;
        }

        public string Type { get; set; }

        public string Value { get; set; }
    }

    public static class GrantTypes
    {
        public static ICollection<string> ClientCredentials => new[] { "client_credentials" };
    }

    public class Client
    {
        public string ClientId { get; set; }

        public ICollection<string> AllowedGrantTypes { get; set; } = new List<string>();

        public ICollection<Secret> ClientSecrets { get; set; } = new List<Secret>();

        public ICollection<string> AllowedScopes { get; set; } = new List<string>();

        public int AccessTokenLifetime { get; set; } = 3600;

        public string ClientClaimsPrefix { get; set; } = "client_";

        public ICollection<ClientClaim> Claims { get; set; } = new List<ClientClaim>();
    }

    public static class HashExtensions
    {
        public static string Sha256(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            using var sha = SHA256.Create();
            return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(input)));
        }
    }
}
