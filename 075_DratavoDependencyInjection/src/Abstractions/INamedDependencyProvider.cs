using System;
using System.Collections.Generic;

namespace Dratavo.DependencyInjection.Abstractions;

/// <summary>
/// Allows multiple implementations,
/// but gives the client the ability to pick a specific one by its name.
/// </summary>
/// <typeparam name="T">The type of the object to be provided.</typeparam>
/// <remarks>
/// Use .NET Dependency Injection and inject IReadOnlyDictionary<string, TService>
/// </remarks>
[Obsolete("Use [FromKeyedServices(\"serviceKey\")] on injection parameter or inject IReadOnlyDictionary<string, TService> or inject IEnumerable<T>")]
public interface INamedDependencyProvider<out T>
{
    /// <summary>
    /// Gets the member of name.
    /// </summary>
    /// <param name="name">The service name.</param>
    /// <returns>Returns registered implementation.</returns>
    /// <remarks>
    /// Use .NET Keyed Dependency Injection [FromKeyedServices("serviceKey")] on injection parameter
    /// or IReadOnlyDictionary<string, TService> and get by key.
    /// </remarks>
    [Obsolete("Use [FromKeyedServices(\"serviceKey\")] on injection parameter or inject IReadOnlyDictionary<string, TService> and get by key")]
    T Get(string name);

    /// <summary>
    /// Gets all registered implementations.
    /// </summary>
    /// <returns>Gets a collection of all registered implementations.</returns>
    /// <remarks>
    /// Use .NET Dependency Injection and inject IEnumerable<T>
    /// or inject IReadOnlyDictionary<string, TService>
    /// and LINQ.Select(keyValuePair => keyValuePair.Key)
    /// </remarks>
    [Obsolete("Injection IEnumerable<T> or IReadOnlyDictionary<string, TService>")]
    IEnumerable<T> GetAll();
}
