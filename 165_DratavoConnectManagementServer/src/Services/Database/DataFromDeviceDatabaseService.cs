/*
 * Stores, looks up, filters and deletes records of data received from devices, each tied to a
 * device row through its DeviceId. Every method works on the ApplicationDbContext the caller
 * passes in, and each method that changes data saves it before returning. Devices are found by
 * internal string id when adding or finding a record for insert, and by numeric id when listing or
 * bulk deleting. An unknown device raises EntityNotFoundException. Paged listing builds one
 * predicate from the device, a text query and an upload time range; the text query first turns
 * matching user names and rule names into id lists with separate queries.
 */
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.DeviceFiles;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

public class DataFromDeviceDatabaseService : IDataFromDeviceDatabaseService
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Looks up the numeric device key from the internal id and writes it into DeviceId before
    /// adding, so the caller's object need not carry it. The passed object is the one tracked and
    /// saved. Returns true whenever it does not throw.
    /// </summary>
    public async Task<bool> AddAsync(ApplicationDbContext dbContext, DataFromDevice dataFromDevice, string deviceInternalId)
    {
        var device = await dbContext.Devices.FirstOrDefaultAsync(x => x.InternalId == deviceInternalId).ConfigureAwait(false);
        if (device == null)
        {
            var ex = new EntityNotFoundException(ErrorCode.NotFoundDevice, deviceInternalId);
            Log.Error(ex, "Failed to save data from device, because device id was not found");
            throw ex;
        }

        dataFromDevice.DeviceId = device.Id;
        dbContext.DataFromDevice.Add(dataFromDevice);
        await dbContext.SaveChangesAsync().ConfigureAwait(false);
        Log.Information("Added DataFromDevice successfully. FileName: {FileName}", dataFromDevice.FileName);
        return true;
    }

    /// <summary>
    /// Returns null when no record has the id. Otherwise it returns the removed entity, which keeps
    /// its loaded values after the save.
    /// </summary>
    public async Task<DataFromDevice?> DeleteAsync(ApplicationDbContext dbContext, int dataFromDeviceId)
    {
        var entity = await dbContext.DataFromDevice.FirstOrDefaultAsync(x => x.Id == dataFromDeviceId).ConfigureAwait(false);
        if (entity == null)
        {
            return null;
        }

        dbContext.DataFromDevice.Remove(entity);
        await dbContext.SaveChangesAsync().ConfigureAwait(false);
        return entity;
    }

    public async Task<DataFromDevice?> GetByIdAsync(ApplicationDbContext dbContext, int dataFromDeviceId)
        => await dbContext.DataFromDevice.FirstOrDefaultAsync(x => x.Id == dataFromDeviceId).ConfigureAwait(false);

    /// <summary>
    /// Checks that the device exists first, so an unknown id throws instead of giving an empty
    /// page. Rows are read untracked because the page is only returned. Filtering, sorting by
    /// property name and skip/take are all handed to PaginateAsync.
    /// </summary>
    public async Task<PaginatedItems<DataFromDevice>> GetPaginatedItemsAsync(ApplicationDbContext dbContext, int deviceId, string query,
        string sortProperty,
        bool sortAsc, int skip, int take, DateTimeOffset? from, DateTimeOffset? to)
    {
        var isRecognized = await dbContext.Devices.AnyAsync(x => x.Id == deviceId).ConfigureAwait(false);
        if (!isRecognized)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundDevice, deviceId);
        }

        var entities = dbContext.DataFromDevice.AsNoTracking();
        var filterExpression = await GetFilterExpressionAsync(dbContext, query, deviceId: deviceId, from: from, to: to).ConfigureAwait(false);
        return await entities.PaginateAsync(skip: skip,
            take: take,
            filterQuery: filterExpression,
            sortProperty: sortProperty,
            sortAsc: sortAsc
        ).ConfigureAwait(false);
    }

    /// <summary>
    /// Without dateTimeBoundary, every record of the device is removed. With it, only records
    /// uploaded strictly before it go; for example, with a boundary of noon, a record uploaded at
    /// exactly noon is kept. Returns an empty array without saving when nothing matches, otherwise
    /// the removed entities.
    /// </summary>
    public async Task<DataFromDevice[]> DeleteByDeviceIdAsync(ApplicationDbContext dbContext, int deviceId, DateTimeOffset? dateTimeBoundary)
    {
        var isRecognized = dbContext.Devices.Any(x => x.Id == deviceId);
        if (!isRecognized)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundDevice, deviceId);
        }

        var entities = dbContext.DataFromDevice.Where(x => x.DeviceId == deviceId);
        if (dateTimeBoundary.HasValue)
        {
            entities = entities.Where(x => x.UploadedOn < dateTimeBoundary);
        }

        var entitiesToRemove = await entities.ToListAsync().ConfigureAwait(false);
        if (!entitiesToRemove.Any())
        {
            return [];
        }

        Log.Information("Removed DataFromDevice successfully. Device Id: {DeviceId}", deviceId);
        dbContext.DataFromDevice.RemoveRange(entitiesToRemove);
        await dbContext.SaveChangesAsync().ConfigureAwait(false);
        return entitiesToRemove.ToArray();
    }

    /// <summary>
    /// Matches a record of the device whose FileName ends with the given name, so a stored name
    /// with text in front still matches. If several match, FirstOrDefault returns one of them with
    /// no ordering applied. Returns null when none match, but throws when the device is unknown.
    /// </summary>
    public async Task<DataFromDevice?> GetForInsertAsync(ApplicationDbContext dbContext, string fileName, string deviceInternalId)
    {
        // The device is read untracked because only its Id is used afterwards.
        var device = await dbContext.Devices.AsNoTracking().FirstOrDefaultAsync(x => x.InternalId == deviceInternalId).ConfigureAwait(false);
        if (device == null)
        {
            var ex = new EntityNotFoundException(ErrorCode.NotFoundDevice, deviceInternalId);
            Log.Error(ex, "DataFromDevice for insert was not found. Device id not recognized");
            throw ex;
        }

        return await dbContext.DataFromDevice.FirstOrDefaultAsync(x => x.DeviceId == device.Id && x.FileName.EndsWith(fileName))
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Overwrites the file name, storage location, size and upload time of an existing record with
    /// the DTO's values. The entity is tracked, so SaveChangesAsync writes these changes. Throws
    /// when the DTO's Id matches no record.
    /// </summary>
    public async Task UpdateOnInsertAsync(ApplicationDbContext dbContext, DataFromDeviceInsertDto insertUpdateDto)
    {
        var entity = await dbContext.DataFromDevice.FirstOrDefaultAsync(x => x.Id == insertUpdateDto.Id).ConfigureAwait(false);
        if (entity == null)
        {
            var ex = new EntityNotFoundException(ErrorCode.NotFoundDataFromDevice, insertUpdateDto.Id);
            Log.Error(ex, "DataFromDevice update after insert failed. Record was not found.");
            throw ex;
        }

        entity.FileName = insertUpdateDto.FileName;
        entity.FileStoreLocation = insertUpdateDto.FileStoreLocation;
        entity.Size = insertUpdateDto.Size;
        entity.UploadedOn = insertUpdateDto.UploadedOn;

        await dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Starts from the device match and passes each optional condition to AndAlso together with a
    /// flag saying whether it is present. These are the text query, from as an inclusive lower
    /// bound and to as an inclusive upper bound on UploadedOn.
    /// </summary>
    private async Task<Expression<Func<DataFromDevice, bool>>?> GetFilterExpressionAsync(ApplicationDbContext dbContext, string query, int deviceId, DateTimeOffset? from, DateTimeOffset? to)
    {
        Expression<Func<DataFromDevice, bool>> devicePredicate = x => x.DeviceId == deviceId;
        var queryExpression = await GetQueryExpressionAsync(dbContext, query).ConfigureAwait(false);
        var filterExpression = devicePredicate.AndAlso(queryExpression != null, queryExpression)
            .AndAlso(from.HasValue, x => x.UploadedOn >= from)
            .AndAlso(to.HasValue, x => x.UploadedOn <= to);
        return filterExpression;
    }

    private async Task<Expression<Func<DataFromDevice, bool>>?> GetQueryExpressionAsync(ApplicationDbContext dbContext, string query)
    {
        // Trimming before the empty check means a whitespace-only query returns null, which means
        // no text filter. User names are searched with the lowercased query as stored, while rule
        // names and file names are lowercased before comparing.
        var queryNormalized = query.Trim().ToLower();
        if (string.IsNullOrEmpty(queryNormalized))
        {
            return null;
        }

        // The ids are loaded into memory here and cast to int? so that Contains can compare them
        // with the nullable UserId and RuleId columns. The arrays then act as fixed values inside
        // the returned expression.
        var userIds = (await dbContext.SecurityUsers.AsNoTracking()
                .Where(x => x.UserName != null && x.UserName.Contains(queryNormalized))
                .Select(x => x.Id)
                .ToListAsync().ConfigureAwait(false))
            .Select(x => (int?)x)
            .ToArray();

        var ruleIds = (await dbContext.Rules.AsNoTracking()
                .Where(x => x.Name.ToLower().Contains(queryNormalized))
                .Select(x => x.Id)
                .ToListAsync().ConfigureAwait(false))
            .Select(x => (int?)x)
            .ToArray();
        // A record matches if its file name contains the query, or the user or the rule that
        // requested it is one of the matched ids; records without a user or rule skip that check.
        return x => x.FileName.ToLower().Contains(queryNormalized)
                    || x.UserId != null && userIds.Contains(x.UserId)
                    || x.RuleId != null && ruleIds.Contains(x.RuleId);
    }
}
