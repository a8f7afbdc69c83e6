/*
 * Read-only lookup of a uint key that can return several values.
 */
namespace Dratavo.IoT.Common.DataStructures;

public interface IReadOnlyOverlapRangeDictionary<Tval>
{
	IReadOnlyList<Tval> Lookup(uint key);
}
