/*
 * Reads and writes persisted macro counter rows, creating a fresh database context per call.
 * LoadOrCreateCounterRangesAsync returns every stored row, plus new zero-valued rows it inserts
 * for expected ids not yet stored. UpdateLastUsedValue overwrites one row's last used value and
 * throws ArgumentException when the row is missing; MacrosCounterSyncStrategy catches that and
 * re-queues the counter.
 */
using Microsoft.EntityFrameworkCore;

using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.Database;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Macros
{
    public class MacrosDatabaseService : IMacrosDatabaseService
    {
        #region Private Fields
        private IMsDbContextFactory dbContextFactory;
        #endregion

        #region Constructors
        public MacrosDatabaseService(IMsDbContextFactory dbContextFactory)
        {
            this.dbContextFactory = dbContextFactory;
        }
        #endregion

        #region Public Methods
        public async Task<IReadOnlyList<MacrosNumCounterRange>> LoadOrCreateCounterRangesAsync(IEnumerable<MacrosCounterId> expectedIds)
        {
            using (var context = dbContextFactory.CreateNewApplicationDbContext())
            {
                // AsNoTracking detaches the loaded rows, so only the newly added rows below are
                // saved.
                var existedRanges = await context.MacroCounterRanges.AsNoTracking().ToListAsync();

                // Deferred query, evaluated once by Any and again by foreach. Except drops
                // duplicate expected ids, so each missing id gets one row.
                var missingIds = expectedIds.Except(existedRanges.Select(x => x.CounterId));

                if (missingIds.Any())
                {
                    var missingRanges = new List<MacrosNumCounterRange>();
                    foreach (var missingId in missingIds)
                    {
                        var missingRange = new MacrosNumCounterRange
                        {
                            CounterId = missingId,
                            LastUsedValue = 0,
                            MaxAvailableValue = 0,
                        };

                        existedRanges.Add(missingRange);
                        missingRanges.Add(missingRange);
                    }

                    await context.MacroCounterRanges.AddRangeAsync(missingRanges);
                    await context.SaveChangesAsync();
                }

                return existedRanges;
            }
        }

        public async Task UpdateLastUsedValue(MacrosCounterId id, UInt64 lastUsedValue)
        {
            using (var context = dbContextFactory.CreateNewApplicationDbContext())
            {
                // A tracked query, so assigning LastUsedValue is saved by SaveChangesAsync.
                var counter = await context.MacroCounterRanges.FirstOrDefaultAsync(x => x.CounterId == id);
                if (counter == null)
                {
                    throw new ArgumentException($"Unknown counter id ({id})");
                }

                counter.LastUsedValue = lastUsedValue;

                await context.SaveChangesAsync();
            }
        }
        #endregion
    }
}
