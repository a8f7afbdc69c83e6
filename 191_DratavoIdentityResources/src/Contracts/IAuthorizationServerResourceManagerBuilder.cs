namespace Dratavo.Identity.Resources.Contracts
{
    /// <summary>
    /// Builds a resource manager of the version TVersion names; callers use the builder class itself.
    /// </summary>
    public interface IAuthorizationServerResourceManagerBuilder<TVersion>
        where TVersion : IBaseAuthorizationServerResourceManager
    {
    }
}
