/*
 * Loads or creates macro counter ranges for the expected counter ids and records a counter's last
 * used value.
 */
using Dratavo.Connect.ManagementServer.DataStructures;

namespace Dratavo.Connect.ManagementServer.Services.Macros;

public interface IMacrosDatabaseService
{
    Task<IReadOnlyList<MacrosNumCounterRange>> LoadOrCreateCounterRangesAsync(IEnumerable<MacrosCounterId> expectedIds);

    Task UpdateLastUsedValue(MacrosCounterId id, ulong lastUsedValue);
}
