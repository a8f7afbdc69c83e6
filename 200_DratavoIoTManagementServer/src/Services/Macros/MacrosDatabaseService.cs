using Microsoft.EntityFrameworkCore;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures;

namespace Dratavo.IoT.ManagementServer.Services.Macros
{
    /// <summary>
    /// Abstraction for automatically assigned numbers saving.
    /// </summary>
    public class MacrosDatabaseService : IMacrosDatabaseService
    {
        public MacrosDatabaseService(IMsDbContextFactory dbContextFactory)
        {
            this.dbContextFactory = dbContextFactory;
        }

        /// <summary>
        /// Load automatically assigned numbers from database for expectedIds set.
        /// If the value for a counter ID exists in expectedIds but not in the database, the entity will be created with default value.
        /// </summary>
        /// <param name="expectedIds">Expected counter ids that contained in database.</param>
        /// <returns>Returns a list of counters.</returns>
        public async Task<IReadOnlyList<MacrosNumCounterRange>> LoadOrCreateCounterRangesAsync(IEnumerable<MacrosCounterId> expectedIds)
        {
            // A fresh context per call keeps this service free of tracked state between calls.
            using var context = dbContextFactory.CreateNewApplicationDbContext();

            // Select existed rows.
            var existedRanges = await context.MacroCounterRanges.AsNoTracking().ToListAsync();

            // Create empty rows if not exist
            var notExistedIds = expectedIds.Except(existedRanges.Select(x => x.CounterId));
            if (notExistedIds.Any())
            {
                List<MacrosNumCounterRange> notExistedRanges = new List<MacrosNumCounterRange>();

                foreach (var notExistedId in notExistedIds)
                {
                    // New counters start at 0, so their first issued value is 1.
                    var counterRange = new MacrosNumCounterRange
                    {
                        CounterId = notExistedId,
                        LastUsedValue = 0,
                        MaxAvailableValue = 0
                    };
                    existedRanges.Add(counterRange);
                    notExistedRanges.Add(counterRange);
                }
                await context.MacroCounterRanges.AddRangeAsync(notExistedRanges);
                await context.SaveChangesAsync();
            }

            return existedRanges;
        }

        /// <summary>
        /// Save the last used automatically assigned number into the database.
        /// </summary>
        /// <param name="id">The automatically assigned number id.</param>
        /// <param name="lastUsedValue">The automatically assigned number value to save.</param>
        /// <returns>Returns a task for async database operation.</returns>
        /// <exception cref="ArgumentException">Unknow counter id.</exception>

        public async Task UpdateLastUsedValue(MacrosCounterId id, ulong lastUsedValue)
        {
            using var context = dbContextFactory.CreateNewApplicationDbContext();

            // Tracked entity, so SaveChangesAsync writes only the changed column.
            var counterContext = await context.MacroCounterRanges.FirstOrDefaultAsync(x => x.CounterId == id);
            if (counterContext == null)
            {
                // Surfaces as a sync failure, and the counter is requeued by the strategy.
                throw new ArgumentException($"Unknown counter id ({id})");
            }
            counterContext.LastUsedValue = lastUsedValue;
            await context.SaveChangesAsync();
        }

        private IMsDbContextFactory dbContextFactory;
    }
}
