/*
 * A read-only lookup from a uint key to a list of values, so one key can yield several values.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.Common.DataStructures;

public interface IReadOnlyOverlapRangeDictionary<Tval>
{
    public IReadOnlyList<Tval> Lookup(uint key);
}
