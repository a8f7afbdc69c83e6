/*
 * Manages link rows between a protocol and a protocol adapter through a caller-supplied
 * ApplicationDbContext. Each row is keyed by the pair of ids and carries an IsInitialized flag.
 * Reads come back untracked with the adapter loaded, while add, update and remove each commit
 * their own change with SaveChangesAsync. Add works as an upsert, but UpdateInitializedState only
 * touches an existing row, so a link must be added before its state can be updated.
 */
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Database
{
    /// <inheritdoc />
    public class ProtocolToProtocolAdapterDatabaseService : IProtocolToProtocolAdapterDatabaseService
    {
        /// <summary>
        /// The rows are untracked, so edits to them are not saved by this context. Include loads
        /// ProtocolAdapter but not Protocol.
        /// </summary>
        public List<ProtocolToProtocolAdapter> GetAllReadOnly(ApplicationDbContext context)
        {
            return context
                .ProtocolToProtocolAdapters
                .AsNoTracking()
                .Include(x => x.ProtocolAdapter)
                .ToList();
        }

        /// <summary>
        /// The argument order is adapter id then protocol id, the reverse of
        /// AddProtocolToProtocolAdapter. Removing a pair that has no row deletes nothing.
        /// </summary>
        public async Task RemoveProtocolToProtocolAdapter(ApplicationDbContext context, int protocolAdapterId, int protocolId)
        {
            await context.DeleteWhereAsync<ProtocolToProtocolAdapter>(x => x.ProtocolAdapterId == protocolAdapterId && x.ProtocolId == protocolId)
                           .ConfigureAwait(false);

            await context.SaveChangesAsync().ConfigureAwait(false);
        }

        public async Task<ProtocolToProtocolAdapter> AddProtocolToProtocolAdapter(ApplicationDbContext context, int protocolId,
                                                                            int protocolAdapterId, bool isInitialized)
        {
            ProtocolToProtocolAdapter protocolToProtocolAdapter = await context.ProtocolToProtocolAdapters
                                                                      .FirstOrDefaultAsync(c => c.Protocol.Id == protocolId && c.ProtocolAdapter.Id == protocolAdapterId)
                                                                      .ConfigureAwait(false);

            // When the pair has no row yet, a new one is built and queued for insert; otherwise
            // the found, tracked row is reused.
            if (protocolToProtocolAdapter == null)
            {
                protocolToProtocolAdapter = new ProtocolToProtocolAdapter
                {
                    ProtocolId = protocolId,
                    ProtocolAdapterId = protocolAdapterId,
                    IsInitialized = isInitialized
                };

                context.ProtocolToProtocolAdapters.Add(protocolToProtocolAdapter);
            }

            // This also covers the existing-row case, so a repeated add with a different flag
            // updates that row instead of creating a duplicate.
            protocolToProtocolAdapter.IsInitialized = isInitialized;
            await context.SaveChangesAsync().ConfigureAwait(false);

            return protocolToProtocolAdapter;
        }

        public async Task<bool> UpdateInitializedState(ApplicationDbContext context, int protocolAdapterId, int protocolId, bool isInitialized)
        {
            ProtocolToProtocolAdapter protocolToProtocolAdapter = await context.ProtocolToProtocolAdapters
                                  .FirstOrDefaultAsync(c => c.ProtocolAdapterId == protocolAdapterId && c.ProtocolId == protocolId)
                                  .ConfigureAwait(false);

            // When the pair has no row, this returns false without saving and never creates one.
            if (protocolToProtocolAdapter != null)
            {
                protocolToProtocolAdapter.IsInitialized = isInitialized;
                await context.SaveChangesAsync().ConfigureAwait(false);
                return true;
            }

            return false;
        }
    }
}
