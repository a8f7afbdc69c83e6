using System;
using System.Collections.Concurrent;
using Dratavo.Connect.Simulators.Common.FailureManager.FailureGenerators;

namespace Dratavo.Connect.Simulators.Common.FailureManager;

/// <summary>
/// Hands out one shared, initialised generator per generator type, so every service that asks for
/// the same type sees the same failure configs.
/// </summary>
public class FailureManager : IFailureManager
{
    private readonly ConcurrentDictionary<Type, IFailureGenerator> generators = new();

    public T GetGenerator<T>() where T : IFailureGenerator, new()
    {
        return (T)generators.GetOrAdd(typeof(T), _ =>
        {
            var generator = new T();
            generator.Init();
            return generator;
        });
    }
}
