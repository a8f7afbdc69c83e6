namespace Dratavo.HelpDesk.Framework.AccessControl.Providers
{
    using System.Security.Claims;

    /// <summary>
    /// Decides whether an identity may perform a user action on a resource.
    /// </summary>
    public interface ISecurityProvider<T>
    {
        bool Can(string userAction, ClaimsIdentity identity, string resourceName, T resource);

        /// <summary>
        /// Throws when the identity may not perform the action on the resource.
        /// </summary>
        void EnsureCan(string userAction, ClaimsIdentity identity, string resourceName, T resource);

        /// <summary>
        /// Throws when the identity may not perform the action on the resource of that id.
        /// </summary>
        void EnsureCan(string userAction, ClaimsIdentity identity, string resourceName, string resourceId);
    }
}
