/*
 * Reads and writes identity-provider settings rows, and the Graph API clients attached to them,
 * through an ApplicationDbContext passed in on every call. Settings are told apart by Type, which
 * holds IDPSource.ToString(), so every type filter compares enum names as text. Lookups return
 * null when nothing matches, except GetSettingsAsync, which returns an empty object. Writes change
 * tracked rows and then call SaveChangesAsync on the same context, so any other changes already
 * pending on that context are saved with them.
 */
using System.Security.Cryptography.X509Certificates;
using Microsoft.EntityFrameworkCore;
using Quartz.Util;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;

namespace Dratavo.Connect.ManagementServer.Services.Database
{
    /// <summary>
    /// Holds no fields, so all state lives in the context each caller supplies, along with that
    /// context's lifetime.
    /// </summary>
    public class IdentityDatabaseService : IIdentityDatabaseService
    {
        /// <inheritdoc/>
        public async Task<IdentitySettings> GetActiveIDPSettingsAsync(ApplicationDbContext dbContext)
        {
            // Matches the first enabled row of any provider type, or null. No ordering is applied,
            // so when several rows are enabled the database decides which one comes back.
            var result = await dbContext.IdentitySettings.FirstOrDefaultAsync(identitySettings => identitySettings.Enabled == true).ConfigureAwait(false);
            return result;
        }

        /// <inheritdoc/>
        public async Task<IdentitySettings> GetActiveIDPSettingsByTypeAsync(ApplicationDbContext dbContext, IDPSource type)
        {
            // Narrows the enabled lookup to one type. Because Type is stored as the enum name, a
            // value of IDPSource matches rows whose Type text equals that name.
            var result = await dbContext.IdentitySettings.FirstOrDefaultAsync(identitySettings => identitySettings.Enabled == true && identitySettings.Type == type.ToString()).ConfigureAwait(false);
            return result;
        }

        /// <inheritdoc/>
        public async Task<IdentitySettings> GetSettingsByIdAsync(ApplicationDbContext dbContext, int settingsIds)
        {
            var result = await dbContext.IdentitySettings.FirstOrDefaultAsync(identitySettings => identitySettings.Id == settingsIds).ConfigureAwait(false); 
            return result;
        }

        /// <inheritdoc/>
        public async Task<IdentitySettings> GetSettingsByNameAsync(ApplicationDbContext dbContext, string name, IDPSource type)
        {
            // Name is matched together with type, so the same name may exist under different
            // types. Null when no row matches.
            return await dbContext.IdentitySettings.FirstOrDefaultAsync(identitySettings => identitySettings.Type == type.ToString() && identitySettings.Name == name).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<IdentitySettings> GetSettingsAsync(ApplicationDbContext dbContext, IDPSource type)
        {
            // Never returns null: when no row of this type exists, a new, unsaved IdentitySettings
            // is returned instead.
            return await dbContext.IdentitySettings.FirstOrDefaultAsync(identitySettings => identitySettings.Type == type.ToString()).ConfigureAwait(false) ?? new IdentitySettings();
        }

        /// <inheritdoc/>
        public async Task<List<IdentitySettings>> GetEnabledSettingsAsync(ApplicationDbContext dbContext, List<IDPSource> types)
        {
            // The enum values are turned into strings first so that Contains compares against the
            // stored Type text inside the query. An empty types list gives an empty result.
            var IDPtypes = types.Select(type => type.ToString()).ToList();
            return await dbContext.IdentitySettings.Where(identitySettings => identitySettings.Enabled && IDPtypes.Contains(identitySettings.Type)).ToListAsync().ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<PaginatedItems<IdentitySettings>> GetAllSettingsAsync(ApplicationDbContext dbContext, IDPSource type, string sortProperty, bool sortAsc, int skip, int take)
        {
            // The type filter is applied before paging, so skip, take and the sort property act
            // only on that type's rows.
            var queryable = dbContext.IdentitySettings.Where(identitySettings => identitySettings.Type == type.ToString());
            var page = await queryable.PaginateAsync(skip, take, sortProperty: sortProperty, sortAsc: sortAsc).ConfigureAwait(false);

            return page;
        }

        /// <inheritdoc/>
        public async Task SaveSettingsAsync(ApplicationDbContext dbContext, IdentitySettings newSettings)
        {
            // This upsert is keyed on Type alone: the first row of the same type is overwritten
            // whatever its Id, and a second row is never inserted for a type that already has one.
            var entities = await dbContext.IdentitySettings.FirstOrDefaultAsync(identitySettings => identitySettings.Type == newSettings.Type).ConfigureAwait(false);

            if (entities == null)
            {
                dbContext.IdentitySettings.Add(newSettings);
            }
            else
            {
                // Only these fields are copied. Name, CertificateBase64,
                // IDPSigningCertificateFilename, MetadataUrl and MetadataFileName keep their
                // stored values.
                entities.Enabled = newSettings.Enabled;
                entities.ClientId = newSettings.ClientId;
                entities.ClientSecret = newSettings.ClientSecret;
                entities.IdentityUri = newSettings.IdentityUri;
                entities.ScimClientId = newSettings.ScimClientId;
                entities.ScimClientSecret = newSettings.ScimClientSecret;
                entities.AutoCreateGroups = newSettings.AutoCreateGroups;
                entities.EntityId = newSettings.EntityId;
                entities.SSOLoginUrl = newSettings.SSOLoginUrl;
                entities.SSOLogoutUrl = newSettings.SSOLogoutUrl;
                entities.IDPSigningCertificateBase64 = newSettings.IDPSigningCertificateBase64;
            }

            await dbContext.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<IdentitySettings> AddSettingsAsync(ApplicationDbContext dbContext, IdentitySettings newSettings)
        {
            // When the new row is enabled, one previously enabled row of the same type is switched
            // off first. That change and the insert both go out in the single SaveChangesAsync
            // below.
            if (newSettings.Enabled)
            {
                // Disable the previous active IDP settings
                var info = await dbContext.IdentitySettings.FirstOrDefaultAsync(identitySettings =>
                    identitySettings.Type == newSettings.Type && identitySettings.Enabled).ConfigureAwait(false);
                if (info != null)
                {
                    info.Enabled = false;
                }
            }

            dbContext.IdentitySettings.Add(newSettings);
            await dbContext.SaveChangesAsync().ConfigureAwait(false);
            // The same instance is returned, so any key the database generates during the save is
            // visible to the caller.
            return newSettings;
        }

        /// <inheritdoc />
        public async Task SetEnabledSettingsStateAsync(ApplicationDbContext dbContext, bool enabled, int settingsId)
        {
            // Only this row's flag changes. Unlike AddSettingsAsync, other enabled rows of the
            // same type are left as they are, and an unknown id does nothing.
            var settingsInDb = await dbContext.IdentitySettings.FirstOrDefaultAsync(x => x.Id == settingsId).ConfigureAwait(false);

            if (settingsInDb is not null)
            {
                settingsInDb.Enabled = enabled;
                await dbContext.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        /// <inheritdoc/>
        public async Task<(IdentitySettings settings, IdentitySettings oldValue)> UpdateSettingsAsync(ApplicationDbContext dbContext, IDPSource type, int settingsId, IdentitySettings settings)
        {
            // get settings in db and update
            IdentitySettings settingsInDb = await dbContext.IdentitySettings.FirstOrDefaultAsync(x => x.Id == settingsId && x.Type == type.ToString()).ConfigureAwait(false);

            // Id and type must both match, so an existing id under another type also yields (null,
            // null).
            if (settingsInDb == null)
            {
                return (null, null);
            }

            // The clone is taken before any assignment, so oldValue holds the state as it was
            // before the update.
            var oldValue = settingsInDb.Clone();
            // Enabled, the client credentials and the SCIM fields are not touched here. Of the
            // methods here, SaveSettingsAsync and SetEnabledSettingsStateAsync are the ones that
            // write them.
            settingsInDb.Name = settings.Name;
            settingsInDb.CertificateBase64 = settings.CertificateBase64;
            settingsInDb.EntityId = settings.EntityId;
            settingsInDb.SSOLoginUrl = settings.SSOLoginUrl;
            settingsInDb.SSOLogoutUrl = settings.SSOLogoutUrl;
            settingsInDb.IDPSigningCertificateBase64 = settings.IDPSigningCertificateBase64;
            settingsInDb.IDPSigningCertificateFilename = settings.IDPSigningCertificateFilename;
            settingsInDb.AutoCreateGroups = settings.AutoCreateGroups;
            settingsInDb.MetadataUrl = settings.MetadataUrl;
            settingsInDb.MetadataFileName = settings.MetadataFileName;

            await dbContext.SaveChangesAsync().ConfigureAwait(false);

            return (settingsInDb, oldValue);
        }

        /// <inheritdoc />
        public async Task<IdentitySettings?> DeleteSettingsAsync(ApplicationDbContext dbContext, IDPSource type, int settingsId)
        {
            var settingsInDb = await dbContext.IdentitySettings
                .FirstOrDefaultAsync(x => x.Id == settingsId && x.Type == type.ToString())
                .ConfigureAwait(false);

            // Null when no row matches both id and type. Otherwise the removed entity is returned,
            // so its values stay available after deletion.
            if (settingsInDb == null) return null;

            dbContext.IdentitySettings.Remove(settingsInDb);
            await dbContext.SaveChangesAsync().ConfigureAwait(false);

            return settingsInDb;
        }

        /// <summary>
        /// Sets the foreign key from the argument, replacing any IdentitySettingsId already on
        /// item, then inserts the item and returns the tracked entity.
        /// </summary>
        public async Task<GraphApiClient> AddGraphApiClientAsync(ApplicationDbContext dbContext, int identitySettingsId, GraphApiClient item)
        {
            item.IdentitySettingsId = identitySettingsId;
            var result = dbContext.GraphApiClients.Add(item);
            await dbContext.SaveChangesAsync();
            return result.Entity;
        }

        /// <summary>
        /// Returns the first client linked to this settings row, or null.
        /// </summary>
        public async Task<GraphApiClient?> GetGraphApiClientAsync(ApplicationDbContext dbContext, int identitySettingsId)
            => await dbContext.GraphApiClients.FirstOrDefaultAsync(x => x.IdentitySettingsId == identitySettingsId);

        /// <summary>
        /// Batch form of the lookup: an empty id array gives an empty list.
        /// </summary>
        public async Task<List<GraphApiClient>?> GetGraphApiClientAsync(ApplicationDbContext dbContext, int[] identitySettingsId)
            => await dbContext.GraphApiClients.Where(x => identitySettingsId.AsEnumerable().Contains(x.IdentitySettingsId)).ToListAsync();

        public async Task<GraphApiClient> UpdateGraphApiClientAsync(ApplicationDbContext dbContext, int identitySettingsId, GraphApiClient item)
        {
            // Upsert keyed on IdentitySettingsId: when no client exists yet, the item is inserted
            // unchanged through AddGraphApiClientAsync.
            var target = await dbContext.GraphApiClients.FirstOrDefaultAsync(x => x.IdentitySettingsId == identitySettingsId);
            if (target is null)
                return await AddGraphApiClientAsync(dbContext, identitySettingsId, item);
            target.Name = item.Name;
            target.ReferenceId = item.ReferenceId;
            target.ClientId = item.ClientId;
            target.TenantId = item.TenantId;
            // A null, empty or whitespace-only secret leaves the stored secret in place, so an
            // update sent without a secret does not erase it. For example, a secret made only of
            // spaces leaves ClientSecret unchanged.
            if (!string.IsNullOrWhiteSpace(item.ClientSecret))
                target.ClientSecret = item.ClientSecret;
            await dbContext.SaveChangesAsync();
            return target;
        }

        public async Task<int> RemoveGraphApiClientAsync(ApplicationDbContext dbContext, int identitySettingsId)
        {
            await dbContext.DeleteWhereAsync<GraphApiClient>(x => x.IdentitySettingsId == identitySettingsId);
            await dbContext.SaveChangesAsync();
            // Returns the id that was passed in, not a count of removed rows.
            return identitySettingsId;
        }
    }
}
