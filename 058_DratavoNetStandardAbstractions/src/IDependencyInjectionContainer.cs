/*
 * Registration contract behind DependencyInjectionContainerExtensions. Every method returns a
 * container, so registrations chain.
 */
namespace Dratavo.NetStandard.Abstractions
{
    using System;

    public interface IDependencyInjectionContainer
    {
        IDependencyInjectionContainer AddTransient   (                                       Type implementationType);
        IDependencyInjectionContainer AddTransient   (Type abstractionType, Type implementationType                 );
        IDependencyInjectionContainer AddSingleton   (                                       Type implementationType);
        IDependencyInjectionContainer AddSingleton   (Type abstractionType, Type implementationType                 );
        /// <summary>
        /// Factory form: the function receives a DependencyServiceProvider, so it can resolve other
        /// services while building the instance.
        /// </summary>
        IDependencyInjectionContainer AddSingleton   (Type abstractionType, Func<DependencyServiceProvider, object> supplier);
        /// <summary>
        /// Instance form, used by the AddSingleton&lt;TAbstraction&gt;(object) and AddInstance
        /// extensions.
        /// </summary>
        IDependencyInjectionContainer AddSingleton   (Type abstractionType, object instance                         );
    }
}
