using System;
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.DependencyInjection
{
    /// <summary>
    ///     A service collection built by <see cref="IServiceCollectionBuilder" /> that builds its own provider.
    /// </summary>
    public interface IServiceCollectionImplementation : IServiceCollection
    {
        IServiceProvider BuildServiceProvider();
    }
}
