/*
 * Lets callers fetch an installed plugin by its exact type.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.DependencyInjection
{
    public interface IPluginsAwareServiceCollection : IServiceCollection
    {
        T FindPlugin<T>() where T : IServiceCollectionPlugin;
    }
}
