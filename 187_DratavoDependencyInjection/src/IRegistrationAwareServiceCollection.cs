using System;

namespace Dratavo.DependencyInjection
{
    /// <summary>
    ///     Implemented by service collections that support registration awareness.
    /// </summary>
    public interface IRegistrationAwareServiceCollection
    {
        /// <summary>
        ///     Checks whether the service type was already registered in the collection.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        bool IsTypeRegistered(Type type);
    }
}
