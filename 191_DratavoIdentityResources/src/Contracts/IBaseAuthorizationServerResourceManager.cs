namespace Dratavo.Identity.Resources.Contracts
{
    /// <summary>
    /// What every version of the resource manager offers.
    /// </summary>
    public interface IBaseAuthorizationServerResourceManager
    {
        /// <summary>
        /// The scopes granted with the current token.
        /// </summary>
        IEnumerable<string> ConsentedScopes { get; }
    }
}
