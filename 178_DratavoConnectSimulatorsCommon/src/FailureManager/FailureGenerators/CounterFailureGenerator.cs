/*
 * Counts checks per failure key and reports a failure when the count reaches the configured step,
 * or each multiple of it when repeating. TestIfFailure advances a shared per-key counter, Reset
 * stores 1 for a key, and TryRemove drops the counter along with the base registration.
 */
using System;
using System.Collections.Concurrent;

namespace Dratavo.Connect.Simulators.Common.FailureManager.FailureGenerators
{
    /// <summary>
    /// Config for the counter generator: fail on check number issueStep, or on every multiple of it
    /// when isRepeating.
    /// </summary>
    public record CounterFailureGeneratorConfig(IFailureGeneratorKey failureGeneratorKey, int issueStep, bool isRepeating) : IFailureGeneratorConfig;

    public class CounterFailureGenerator : BaseFailureGenerator<CounterFailureGeneratorConfig>
    {
        private static readonly int defaultCounter = 1;
        private ConcurrentDictionary<IFailureGeneratorKey, int> counter;
        public CounterFailureGenerator()
        {
            counter = new ConcurrentDictionary<IFailureGeneratorKey, int>();
        }

        public override bool TryRemove(IFailureGeneratorKey key, out (CounterFailureGeneratorConfig, Action<bool>) popTuple)
        {
            if (base.TryRemove(key, out popTuple))
            {
                // Clearing the count here means a key registered again starts counting from 1.
                counter.TryRemove(key, out var removed);
                return true;
            }
            return false;
        }

        public void Reset(IFailureGeneratorKey key)
        {
            // Since the counter now holds 1, the next check for this key counts as 2.
            counter[key] = defaultCounter;
        }

        protected override bool TestIfFailure(IFailureGeneratorKey key, CounterFailureGeneratorConfig config)
        {
            // The first check for a key yields 1 and each later one adds one; with issueStep 3 and
            // repeating, checks 3, 6 and 9 fail.
            var count = counter.AddOrUpdate(key, k => defaultCounter, (k, oldValue) => oldValue + 1);

            if (config.isRepeating)
            {
                return count % config.issueStep == 0;
            }
            else
            {
                // Only the single matching check fails; later counts never match again.
                return config.issueStep == count;
            }
        }
    }
}
