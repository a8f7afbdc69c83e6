using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.Common.DataStructures;

/// <summary>
/// Maps ranges of keys, which may overlap, to values. Ranges are added first; BuildTree orders
/// them by lower bound before lookups.
/// </summary>
public class OverlapRangeDictionary<Tval> : IReadOnlyOverlapRangeDictionary<Tval>
{
    private readonly List<(uint Lower, uint Upper, Tval Value)> ranges = new();

    /// <summary>
    /// Both bounds are inclusive.
    /// </summary>
    public void AddRange(uint lower, uint upper, Tval value) => ranges.Add((lower, upper, value));

    public void BuildTree() => ranges.Sort((x, y) => x.Lower.CompareTo(y.Lower));

    public IReadOnlyList<Tval> Lookup(uint key) =>
        ranges.TakeWhile(r => r.Lower <= key).Where(r => r.Upper >= key).Select(r => r.Value).ToList();
}
