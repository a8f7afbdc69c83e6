namespace Dratavo.DependencyInjection
{
    /// <summary>
    ///     Marks an extension installed into a service collection by <see cref="IServiceCollectionBuilder.AddPlugin{T}" />
    ///     and found again through <see cref="IPluginsAwareServiceCollection.FindPlugin{T}" />.
    /// </summary>
    public interface IServiceCollectionPlugin
    {
    }
}
