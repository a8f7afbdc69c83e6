/*
 * Checks that the bearer JWT in an authorization header names the given agent. It takes the token
 * from a "Bearer <token>" header, reads it with JwtSecurityTokenHandler.ReadToken, and compares
 * its Name claim with the agent identifier. Missing or malformed credentials raise
 * Unauthenticated, and a token with no Name claim raises PermissionDenied. A name mismatch first
 * asks the connection guard to block the agent, then throws.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using Grpc.Core;

namespace Dratavo.CloudLink.Broker.Proxy
{
    internal sealed class ProxyAuthorization
    {
        private readonly IConnectionGuard _connectionGuard;

        public ProxyAuthorization(IConnectionGuard connectionGuard)
        {
            _connectionGuard = connectionGuard ?? throw new ArgumentNullException(nameof(connectionGuard));
        }

        public void ProcessRequest(string agentIdentifier, string authorizationHeaderText)
        {
            // A blank agent identifier is treated as a caller error, so it raises
            // ArgumentException rather than a gRPC status.
            if (string.IsNullOrWhiteSpace(agentIdentifier)) throw new ArgumentException(nameof(agentIdentifier));
            if (string.IsNullOrWhiteSpace(authorizationHeaderText)) throw new RpcException(new Status(StatusCode.Unauthenticated, $"Authorization not found [{agentIdentifier}]"));

            var credentials = GetBearerToken(authorizationHeaderText);
            if (string.IsNullOrWhiteSpace(credentials)) throw new RpcException(new Status(StatusCode.Unauthenticated, $"Credentials not found [{agentIdentifier}]"));

            var jst = new JwtSecurityTokenHandler().ReadToken(credentials) as JwtSecurityToken;
            if (jst == null) throw new RpcException(new Status(StatusCode.Unauthenticated, $"Malformed credentials [{agentIdentifier}]"));

            // Only the first Name claim is used, matched on the exact claim-type string.
            var claim = jst.Claims.FirstOrDefault(c => c.Type.Equals(System.Security.Claims.ClaimTypes.Name));
            if (claim == null) throw new RpcException(new Status(StatusCode.PermissionDenied, $"No valid permissions found [{agentIdentifier}]"));

            // string.Equals is ordinal and case-sensitive, so a claim of "Agent1" does not match
            // "agent1".
            if (claim.Value.Equals(agentIdentifier)) return; // continue

            _connectionGuard.Block(agentIdentifier, "Agent identifier/token mismatch.");

            throw new RpcException(new Status(StatusCode.PermissionDenied, $"Malformed [{agentIdentifier}]"));
        }

        private static string GetBearerToken(string authorizationHeaderText)
        {
            // Null separators split on any whitespace and empty entries are dropped. So "Bearer
            // abc" gives two parts, while "Bearer a b" gives three and returns null.
            string[] parts = authorizationHeaderText.Split(default(char[]), StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2) return null;
            // The scheme check ignores case, so "BEARER" and "bearer" both pass.
            if (!parts[0].Equals("bearer", StringComparison.InvariantCultureIgnoreCase)) return null;

            return parts[1];
        }
    }
}
