/*
 * Decides failures at random with a set percentage. TryAdd rejects any percentage outside 0 to 100
 * before passing the config to the base class, and TestIfFailure draws from one static Random
 * shared by all instances.
 */
using System;
using System.Text.Json.Nodes;

using Serilog;

namespace Dratavo.Connect.Simulators.Common.FailureManager.FailureGenerators;

public record RandomFailureGeneratorConfig(IFailureGeneratorKey failureGeneratorKey, int issuePercentage) : IFailureGeneratorConfig;

public class RandomFailureGenerator : BaseFailureGenerator<RandomFailureGeneratorConfig>
{
    private static readonly Random _random = new();

    protected override bool TestIfFailure(IFailureGeneratorKey key, RandomFailureGeneratorConfig config)
    {
        // Next(100) yields 0 to 99, so the chance is issuePercentage/100: with 30, rolls 0 to 29
        // fail; 0 never fails and 100 always does.
        return config.issuePercentage > _random.Next(100);
    }

    public override bool TryAdd(RandomFailureGeneratorConfig config, Action<bool> callback, out IFailureGeneratorKey key)
    {
        if (config.issuePercentage < 0 || config.issuePercentage > 100)
        {
            throw new ArgumentException("Percentages can be only between 0 and 100");
        }

        return base.TryAdd(config, callback, out key);
    }
}
