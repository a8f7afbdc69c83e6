namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// Client Credentials Types
    /// </summary>
    public enum ClientCredentialsTypes
    {
        /// <summary>
        /// Send client id & secret as part of authorization header
        /// </summary>
        AuthorizationHeader = 0,
        /// <summary>
        /// Send client id & secret as part of the post body
        /// </summary>
        PostBody = 1,
    }
}
