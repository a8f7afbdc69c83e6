using System;
using System.Collections.Generic;

namespace Dratavo.DependencyInjection.Abstractions;

/// <summary>
/// Determines application host type.
/// </summary>
[Obsolete("Use HostApplicationBuilderExtensions.GetApplicationType() from Dratavo.MobiControl.HostModule")]
public enum ApplicationHostType
{
    /// <summary>
    /// Any.
    /// </summary>
    Any,

    /// <summary>
    /// Deployment Server.
    /// </summary>
    DeploymentServer,

    /// <summary>
    /// Management Server.
    /// </summary>
    ManagementServer,

    /// <summary>
    /// Upgrade Extensions.
    /// </summary>
    UpgradeExtensions,

    /// <summary>
    /// Admin tool.
    /// </summary>
    AdminUtility,

    /// <summary>
    /// Client (default of ContainerWrapper).
    /// </summary>
    Client
}

/// <summary>
/// <see cref="IContainerWrapper"/> interface defines container for
/// registering and resolving dependencies and services.
/// </summary>
[Obsolete("Use Microsoft.Extensions.DependencyInjection.IServiceCollection")]
public interface IContainerWrapper
{
    /// <summary>
    /// Gets the host type property.
    /// </summary>
    [Obsolete("Use Dratavo.MobiControl.HostModule.HostApplicationBuilderExtensions.GetApplicationType()")]
    ApplicationHostType HostType { get; }

    /// <summary>
    /// Registers an existing object instance as a singleton of TService.
    /// </summary>
    /// <typeparam name="TService">The type to be registered.</typeparam>
    /// <param name="implementationInstance">The object instance the container will return when type TService is resolved.</param>
    [Obsolete("Use Microsoft.Extensions.DependencyInjection")]
    void AddSingleton<TService>(TService implementationInstance) where TService : class;

    /// <summary>
    /// Registers an implementation instance of a service.
    /// </summary>
    /// <param name="serviceType">The type to be registered.</param>
    /// <param name="implementationInstance">The object the register instance the container will return when type TService is resolved.</param>
    [Obsolete("Use Microsoft.Extensions.DependencyInjection")]
    void AddSingleton(Type serviceType, object implementationInstance);

    /// <summary>
    /// Register a singleton of TService with the type provided as an argument.
    /// </summary>
    /// <param name="serviceType">The type of the requested service.</param>
    [Obsolete("Use Microsoft.Extensions.DependencyInjection")]
    void AddSingleton(Type serviceType);

    /// <summary>
    /// Register a singleton of TService with the type provided as an argument.
    /// </summary>
    /// <typeparam name="TService">The type of the requested.</typeparam>
    [Obsolete("Use Microsoft.Extensions.DependencyInjection")]
    void AddSingleton<TService>() where TService : class;

    /// <summary>
    /// Registers a singleton by specifying the service type and the implementation type.
    /// </summary>
    /// <param name="serviceType">The type of the service to use in place of the implementation type.</param>
    /// <param name="implementationType">The type of the implementation to use in place of the service type.</param>
    [Obsolete("Use Microsoft.Extensions.DependencyInjection")]
    void AddSingleton(Type serviceType, Type implementationType);

    /// <summary>
    /// Registers a singleton by specifying the service type and the implementation type.
    /// </summary>
    /// <typeparam name="TService">The type of the service.</typeparam>
    /// <typeparam name="TImplementation">The implementation type used for resolution.</typeparam>
    [Obsolete("Use Microsoft.Extensions.DependencyInjection")]
    void AddSingleton<TService, TImplementation>() where TService : class where TImplementation : class, TService;

    /// <summary>
    /// Register a singleton of TService with the calling factory method.
    /// </summary>
    /// <typeparam name="TService">The type of the service.</typeparam>
    /// <param name="implementationFactory">The instance factory.</param>
    [Obsolete("Use Microsoft.Extensions.DependencyInjection")]
    void AddSingleton<TService>(Func<IServiceProvider, TService> implementationFactory) where TService : class;

    /// <summary>
    /// Register a singleton of TService with the calling factory method.
    /// </summary>
    /// <typeparam name="TService">The type of the service.</typeparam>
    /// <typeparam name="TImplementation">The implementation.</typeparam>
    /// <param name="implementationFactory">The implementation factory.</param>
    [Obsolete("Use Microsoft.Extensions.DependencyInjection")]
    void AddSingleton<TService, TImplementation>(Func<IServiceProvider, TImplementation> implementationFactory)
        where TService : class
        where TImplementation : class, TService;

    /// <summary>
    /// Registers a transient by implementing an interface or base class passed in as serviceType.
    /// </summary>
    /// <param name="serviceType">The type of the service to use in place of the implementation type.</param>
    /// <param name="implementationType">The type of the implementation to use in place of the service type.</param>
    [Obsolete("Use Microsoft.Extensions.DependencyInjection")]
    void AddTransient(Type serviceType, Type implementationType);

    /// <summary>
    /// Registers a transient by implementing an interface or base class passed in as serviceType.
    /// </summary>
    /// <typeparam name="TService">The type of the service.</typeparam>
    /// <typeparam name="TImplementation">The implementation type used for resolution.</typeparam>
    [Obsolete("Use Microsoft.Extensions.DependencyInjection")]
    void AddTransient<TService, TImplementation>() where TService : class where TImplementation : class, TService;

    /// <summary>
    /// Register a transient of TService with the type provided as an argument.
    /// </summary>
    /// <param name="serviceType">The type of the requested service.</param>
    [Obsolete("Use Microsoft.Extensions.DependencyInjection")]
    void AddTransient(Type serviceType);

    /// <summary>
    /// Registers a transient types for the resolution in the container.
    /// </summary>
    /// <typeparam name="TService">The type to be registered as a transient.</typeparam>
    [Obsolete("Use Microsoft.Extensions.DependencyInjection")]
    void AddTransient<TService>() where TService : class;

    /// <summary>
    /// Register a transient of TService with the calling factory method.
    /// </summary>
    /// <typeparam name="TService">The type of the service.</typeparam>
    /// <param name="implementationFactory">The instance factory.</param>
    [Obsolete("Use Microsoft.Extensions.DependencyInjection")]
    void AddTransient<TService>(Func<IServiceProvider, TService> implementationFactory) where TService : class;

    /// <summary>
    /// Register a transient of TService with the calling factory method.
    /// </summary>
    /// <typeparam name="TService">The type of the service.</typeparam>
    /// <typeparam name="TImplementation">The implementation.</typeparam>
    /// <param name="implementationFactory">The implementation factory.</param>
    [Obsolete("Use Microsoft.Extensions.DependencyInjection")]
    void AddTransient<TService, TImplementation>(
        Func<IServiceProvider, TImplementation> implementationFactory)
        where TService : class
        where TImplementation : class, TService;

    /// <summary>
    /// Registers a named singleton.
    /// </summary>
    /// <typeparam name="TService">The type of the requested service.</typeparam>
    /// <typeparam name="TImplementation">The type of the implementation used for resolution.</typeparam>
    /// <param name="name">The name of the requested service.</param>
    [Obsolete("Use Microsoft.Extensions.DependencyInjection")]
    void AddNamedSingleton<TService, TImplementation>(string name) where TService : class where TImplementation : class, TService;

    /// <summary>
    /// Registers a named singleton using a factory method.
    /// </summary>
    /// <typeparam name="TService">The type of the requested service.</typeparam>
    /// <typeparam name="TImplementation">The type of the implementation used for resolution.</typeparam>
    /// <param name="name">The name of the requested service.</param>
    /// <param name="implementationFactory">The factory that creates the requested service.</param>
    [Obsolete("Use Microsoft.Extensions.DependencyInjection")]
    void AddNamedSingleton<TService, TImplementation>(string name, Func<IServiceProvider, TImplementation> implementationFactory)
        where TService : class
        where TImplementation : class, TService;

    /// <summary>
    /// Registers a named transient.
    /// </summary>
    /// <typeparam name="TService">The type of the requested service.</typeparam>
    /// <typeparam name="TImplementation">The type of the implementation used for resolution.</typeparam>
    /// <param name="name">The name of the requested service.</param>
    [Obsolete("Use Microsoft.Extensions.DependencyInjection")]
    void AddNamedTransient<TService, TImplementation>(string name) where TService : class where TImplementation : class, TService;

    /// <summary>
    /// Registers a named transient using a factory method.
    /// </summary>
    /// <typeparam name="TService">The type of the requested service.</typeparam>
    /// <typeparam name="TImplementation">The type of the implementation used for resolution.</typeparam>
    /// <param name="name">The name of the requested service.</param>
    /// <param name="implementationFactory">The factory that creates the requested service.</param>
    [Obsolete("Use Microsoft.Extensions.DependencyInjection")]
    void AddNamedTransient<TService, TImplementation>(string name, Func<IServiceProvider, TImplementation> implementationFactory)
        where TService : class
        where TImplementation : class, TService;

    /// <summary>
    /// Resolves a service.
    /// </summary>
    /// <typeparam name="T">The type of the requested service.</typeparam>
    /// <param name="provider">Service provider.</param>
    /// <returns>Instance of service.</returns>
    /// <remarks>Do not use it as service localtor.</remarks>
    [Obsolete("Do not use it as service localtor")]
    T GetService<T>(IServiceProvider provider);

    /// <summary>
    /// Resolves a required service.
    /// </summary>
    /// <param name="provider">Service provider.</param>
    /// <param name="serviceType">The type of the requested service.</param>
    /// <returns>Instance of service.</returns>
    /// <remarks>Do not use it as service localtor.</remarks>
    [Obsolete("Do not use it as service localtor")]
    object GetRequiredService(IServiceProvider provider, Type serviceType);

    /// <summary>
    /// Resolves a required service.
    /// </summary>
    /// <typeparam name="T">The type of the requested service.</typeparam>
    /// <param name="provider">Service provider.</param>
    /// <returns>Instance of service.</returns>
    /// <remarks>Do not use it as service localtor.</remarks>
    [Obsolete("Do not use it as service localtor")]
    T GetRequiredService<T>(IServiceProvider provider);

    /// <summary>
    /// Resolves multiple services.
    /// </summary>
    /// <typeparam name="T">The type of the requested service.</typeparam>
    /// <param name="provider">Service provider.</param>
    /// <returns>Instance of service.</returns>
    /// <remarks>Do not use it as service localtor.</remarks>
    [Obsolete("Do not use it as service localtor")]
    IEnumerable<T> GetServices<T>(IServiceProvider provider);

    /// <summary>
    /// Resolve all registered instances of a type.
    /// </summary>
    /// <param name="provider">Service provider.</param>
    /// <param name="serviceType">The type of the requested service.</param>
    /// <returns>Instance of service.</returns>
    /// <remarks>Do not use it as service localtor.</remarks>
    [Obsolete("Do not use it as service localtor")]
    IEnumerable<object> GetServices(IServiceProvider provider, Type serviceType);
}
