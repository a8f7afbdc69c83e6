using System.Linq;
using Dratavo.Connect.Common.DataStructures;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Support.Tests;

// Calculated stored properties (key) and the properties their expressions read (value).
public class BiMappingDictionaryTests
{
    [Fact]
    public void Both_sides_find_each_other()
    {
        var map = new BiMappingDictionary<string, string>();
        map.Add("total", "a");
        map.Add("total", "b");
        map.Add("ratio", "a");

        Assert.True(map.TryGetValue("total", out var reads));
        Assert.Equal(new[] { "a", "b" }, reads.OrderBy(x => x));
        Assert.True(map.TryGetKeys("a", out var dependants));
        Assert.Equal(new[] { "ratio", "total" }, dependants.OrderBy(x => x));
        Assert.False(map.TryGetKeys("c", out _));
    }

    [Fact]
    public void Removing_a_key_drops_values_that_nothing_else_reads()
    {
        var map = new BiMappingDictionary<string, string>();
        map.Add("total", "a");
        map.Add("total", "b");
        map.Add("ratio", "a");

        Assert.True(map.RemoveByKey("total", out _));

        Assert.Equal(new[] { "a" }, map.GetAllValues());
        Assert.Equal(new[] { "ratio" }, map.TryGetKeys("a", out var keys) ? keys.ToArray() : null);

        Assert.True(map.RemoveByValue("a", out _));
        Assert.Empty(map.GetAllKeys());
    }
}
