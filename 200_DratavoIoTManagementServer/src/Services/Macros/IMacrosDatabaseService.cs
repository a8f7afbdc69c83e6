using Dratavo.IoT.ManagementServer.DataStructures;

namespace Dratavo.IoT.ManagementServer.Services.Macros;

/// <summary>
/// Provides access and updates to macros' counter ranges stored in database.
/// </summary>
public interface IMacrosDatabaseService
{
    /// <summary>
    /// Returns counter ranges found in database. If range is not found than it's created and returned.
    /// </summary>
    /// <param name="expectedIds">Ids used for loading or creating counter ranges.</param>
    /// <returns>Loaded or created counter ranges.</returns>
    Task<IReadOnlyList<MacrosNumCounterRange>> LoadOrCreateCounterRangesAsync(IEnumerable<MacrosCounterId> expectedIds);

    /// <summary>
    /// Updates last used value in database for corresponding macro.
    /// </summary>
    /// <param name="id">Type of macro.</param>
    /// <param name="lastUsedValue">Last used value by given macro.</param>
    Task UpdateLastUsedValue(MacrosCounterId id, ulong lastUsedValue);
}
