namespace Dratavo.NetCore.Web.Extended
{
    /// <summary>
    /// Defines the defined actions used in authentication/authorization.
    /// </summary>
    internal static class ExtendedUniqueActions
    {
        /// <summary>
        /// Access to the Identity Server.
        /// </summary>
        public const string IdentityServer = "IdentityServer";

        /// <summary>
        /// Access to the Grpc Service.
        /// </summary>
        public const string GrpcService = "GrpcService";
    }
}
