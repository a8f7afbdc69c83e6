/*
 * Holds the endpoint, client identity, secret and scope used to request authorization tokens; each
 * starts null.
 */
namespace Dratavo.CloudLink.GrpcServer
{
    public sealed class AuthorizationConfiguration
    {
        public string? Uri { get; set; } = null!;

        public string? ClientId { get; set; } = null!;

        public string? Secret { get; set; } = null!;

        public string? Scope { get; set; } = null!;
    }
}
