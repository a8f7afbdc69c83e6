namespace Dratavo.CloudLink.Services.Api.OAuth
{
    /// <summary>
    /// OAuth related string constants.
    /// </summary>
    internal static class OauthConstants
    {
        /// <summary>
        /// The client Id.
        /// </summary>
        public const string ClientId = "client_id";

        /// <summary>
        /// The claim value email.
        /// </summary>
        public const string Email = "email";
        
        /// <summary>
        /// The claim value name.
        /// </summary>
        public const string Name = "name";

        /// <summary>
        /// The user principal name.
        /// </summary>
        public const string UserPrincipalName = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/upn";

        /// <summary>
        /// The principal type.
        /// </summary>
        public const string PrincipalType = "principal_type";

        /// <summary>
        /// The principal type service.
        /// </summary>
        public const string PrincipalTypeService = "service";

        /// <summary>
        /// The principal type user.
        /// </summary>
        public const string PrincipalTypeUser = "user";
    }
}
