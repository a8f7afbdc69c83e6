using System;
using System.Collections.Concurrent;

namespace Dratavo.Connect.Simulators.Common.FailureManager.FailureGenerators;

/// <summary>
/// Keeps one config and callback per key. A check for a key without config never fails; otherwise
/// the derived generator decides, and the callback is told the outcome.
/// </summary>
public abstract class BaseFailureGenerator<TConfig> : IFailureGenerator where TConfig : IFailureGeneratorConfig
{
    private readonly ConcurrentDictionary<IFailureGeneratorKey, (TConfig, Action<bool>)> configs = new();

    public virtual void Init()
    {
    }

    public bool TestIfFailure(IFailureGeneratorKey key)
    {
        if (!configs.TryGetValue(key, out var entry))
        {
            return false;
        }

        var (config, callback) = entry;
        var failure = TestIfFailure(key, config);
        callback?.Invoke(failure);
        return failure;
    }

    protected abstract bool TestIfFailure(IFailureGeneratorKey key, TConfig config);

    public virtual bool TryAdd(TConfig config, Action<bool> callback, out IFailureGeneratorKey key)
    {
        key = config.failureGeneratorKey;
        return configs.TryAdd(key, (config, callback));
    }

    /// <summary>
    /// Replaces the config of the key (keeping its callback) or adds it with none.
    /// </summary>
    public virtual bool TryAddOrUpdate(TConfig config, out IFailureGeneratorKey key)
    {
        key = config.failureGeneratorKey;
        configs.AddOrUpdate(key, _ => (config, null), (_, old) => (config, old.Item2));
        return true;
    }

    public bool TryGetConfig(IFailureGeneratorKey key, out TConfig config)
    {
        var found = configs.TryGetValue(key, out var entry);
        config = entry.Item1;
        return found;
    }

    public virtual bool TryRemove(IFailureGeneratorKey key, out (TConfig, Action<bool>) popTuple)
    {
        return configs.TryRemove(key, out popTuple);
    }
}
