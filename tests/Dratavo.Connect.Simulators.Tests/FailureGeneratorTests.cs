using Dratavo.Connect.Simulators.Common.FailureManager;
using Dratavo.Connect.Simulators.Common.FailureManager.FailureGenerators;
using Xunit;

namespace Dratavo.Connect.Simulators.Tests;

/// <summary>
/// The counter rule behind the download failure settings: fail on check number N once, or on every
/// multiple of N when repeating; a key without settings never fails.
/// </summary>
public class FailureGeneratorTests
{
    [Theory]
    [InlineData(false, "__X___")]
    [InlineData(true, "__X__X")]
    public void CounterFailsOnTheNthCheckOnceOrEveryNth(bool repeating, string expected)
    {
        var generator = new FailureManager().GetGenerator<CounterFailureGenerator>();
        var key = new FailureGeneratorStringFailTypeKey("download", FailureType.Failed);
        var other = new FailureGeneratorStringFailTypeKey("download", FailureType.Timeout);
        generator.TryAddOrUpdate(new CounterFailureGeneratorConfig(key, 3, repeating), out _);

        var checks = string.Concat(Enumerable.Range(0, 6).Select(_ => generator.TestIfFailure(key) ? 'X' : '_'));

        Assert.Equal(expected, checks);
        Assert.False(generator.TestIfFailure(other));
    }
}
