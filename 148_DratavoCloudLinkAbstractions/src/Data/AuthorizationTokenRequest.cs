using System.Diagnostics.CodeAnalysis;

namespace Dratavo.CloudLink.Abstractions.Data
{
    /// <summary>
    /// Represents the request to obtain OAuth token.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class AuthorizationTokenRequest
    {
        /// <summary>
        /// Authorization Endpoint.
        /// </summary>
        public string AuthorizationEndpoint { get; set; }

        /// <summary>
        /// Client Id.
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Secret.
        /// </summary>
        public string Secret { get; set; }

        /// <summary>
        /// Scope.
        /// </summary>
        public string Scope { get; set; }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Equality needs the same type and ordinal-equal values for all four strings. The
            // properties are dereferenced directly, so a null value on this instance throws.
            return obj is AuthorizationTokenRequest request &&
                   AuthorizationEndpoint.Equals(request.AuthorizationEndpoint) &&
                   ClientId.Equals(request.ClientId) &&
                   Secret.Equals(request.Secret) &&
                   Scope.Equals(request.Scope);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The hash comes from the concatenation of all four values, so equal requests always
            // produce equal hashes. Null values concatenate as empty.
            return $"{AuthorizationEndpoint}{ClientId}{Scope}{Secret}".GetHashCode();
        }
    }
}
