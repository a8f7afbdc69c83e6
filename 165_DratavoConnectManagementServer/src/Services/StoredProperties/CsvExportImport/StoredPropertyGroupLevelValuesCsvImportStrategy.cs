/*
 * Imports group-level custom attribute values from CSV rows holding a group path, an attribute
 * name and a value. Initialize must run first because it sets the context, the user and the update
 * buffer. BeforeProcessingAsync then loads the group path map and works out which groups the user
 * may touch. ProcessRowAsync validates each row and buffers its value under every group id its
 * path maps to, without writing anything. AfterRowsProcessedAsync drops values equal to what is
 * already stored, upserts the rest in chunks of 1000 and then fires one completion hook.
 */
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.StoredProperties.CsvExportImport.Common;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Connect.ManagementServer.Services.StoredProperties.CsvExportImport;

public class StoredPropertyGroupLevelValuesCsvImportStrategy(
    IDeviceTypesInMemoryService deviceTypesInMemoryService,
    ICacheManagerDeviceGroup cacheManagerDeviceGroup,
    IAuditLoggingService auditLoggingService,
    IStoredPropertyDeviceGroupValueService storedPropertyDeviceGroupValueService,
    IUserRolesFilteringHelper userRolesFilteringHelper)
    : IEntityCsvImportStrategy<FailedImportGroupLevelPropertyValuesRow, ParsedGroupLevelPropertyValuesRow>
{
    /// <summary>
    /// ParseRow finds each cell with Array.IndexOf on this array, so the array order decides which
    /// cell is read for each field.
    /// </summary>
    public static string[] ColumnNames =
    [
        "Group Full Path",
        "Custom Attribute Name",
        "Custom Attribute Value"
    ];

    public string[] Headers => ColumnNames;

    public string Title => CsvFileConstants.CustomAttributeGroupValuesHeaderPrefix;

    /// <summary>
    /// BeforeProcessingAsync replaces this case-insensitive map with the one from the cache, so
    /// lookups then follow that map's comparer.
    /// </summary>
    private Dictionary<string, IEnumerable<int>> groupPathToGroupIdMap = new(StringComparer.InvariantCultureIgnoreCase);
    /// <summary>
    /// Filled in BeforeProcessingAsync. A row whose path maps to any group outside this set is
    /// rejected.
    /// </summary>
    private HashSet<int> allowedGroupIds = null!;

    private int userId;
    private ApplicationDbContext context = null!;
    /// <summary>
    /// Buffered values keyed by group id and property id. A later row with the same key overwrites
    /// the earlier one, so the last occurrence in the file wins.
    /// </summary>
    private Dictionary<(int deviceGroupId, string propertyId), string> updates = null!;

    /// <summary>
    /// Must run before BeforeProcessingAsync, which passes the context to the role filter. It must
    /// also run before any row, since it creates the buffer that ProcessRowAsync fills.
    /// </summary>
    public void Initialize(ApplicationDbContext context, int userId)
    {
        this.context = context;
        this.userId = userId;
        updates = [];
    }

    public string EntityName => "stored property group level values";

    public int MaxRowsCount => CsvFileConstants.MaxRowsAllowedInCsvValues;

    public Task<EntityDependencyView?> BeforeProcessingAsync()
    {
        groupPathToGroupIdMap = cacheManagerDeviceGroup.GetGroupPathToGroupIdMap();

        // Group ids from every path are flattened and filtered once, so each row's permission
        // check is only a hash lookup.
        allowedGroupIds = userRolesFilteringHelper
            .FilterToAllowedGroupIdsForUser(context, groupPathToGroupIdMap.Values.SelectMany(x => x).ToList())
            .ToHashSet();

        return Task.FromResult<EntityDependencyView?>(null);
    }

    public ParsedGroupLevelPropertyValuesRow ParseRow(string[] row)
    {
        var groupFullPath = row[Array.IndexOf(ColumnNames, "Group Full Path")];
        var propertyName = row[Array.IndexOf(ColumnNames, "Custom Attribute Name")];
        var propertyValue = row[Array.IndexOf(ColumnNames, "Custom Attribute Value")];
        // A row with fewer than three cells throws when it is indexed above. The null-forgiving
        // operators only silence warnings.
        return new ParsedGroupLevelPropertyValuesRow(groupFullPath!, propertyName!, propertyValue!);
    }

    public Task<RowProcessingResult<FailedImportGroupLevelPropertyValuesRow>> ProcessRowAsync(
        ParsedGroupLevelPropertyValuesRow row,
        int rowNumber)
    {
        if (!ValidateStoredPropertyRecord(row, out var groupIds, out var storedProperty, out var valuesErrorCode))
        {
            var failedRow = ParsedRowToFailedRow(row, rowNumber);
            failedRow.ValuesErrorCode = valuesErrorCode;
            // The type is reported only when the attribute was resolved. That happens when
            // validation failed on the value itself.
            if (storedProperty?.Type?.Type is { } propertyType)
            {
                failedRow.PropertyType = storedProperty.Type.Type;
            }

            return Task.FromResult(new RowProcessingResult<FailedImportGroupLevelPropertyValuesRow>
            {
                IsSuccessful = false,
                FailedRow = failedRow
            });
        }

        // One path can map to several group ids, and the value is buffered for each of them.
        foreach (var groupId in groupIds!)
            updates[(groupId, storedProperty!.Id)] = row.propertyValue!;

        return Task.FromResult(new RowProcessingResult<FailedImportGroupLevelPropertyValuesRow>
        {
            IsSuccessful = true
        });
    }

    public bool PartialSuccessPossible => true;

    public async Task<ErrorCode?> AfterRowsProcessedAsync()
    {
        var existingValues = storedPropertyDeviceGroupValueService.GetExistingValues(updates.Keys);

        // For example, the buffer holds (5,"p1")="x" and (6,"p1")="y", and "x" is already stored
        // for (5,"p1"). In that case only the update for group 6 is kept.
        var requiredUpdatesOnly = updates
            .Where(x => !existingValues.TryGetValue(x.Key, out var existingPropertyValue)
                        || !SamePropertyValue(existingPropertyValue, x.Value))
            .Select(x => new StoredPropertyDeviceGroupValueView
            {
                DeviceGroupId = x.Key.deviceGroupId,
                PropertyId = x.Key.propertyId,
                Value = x.Value
            })
            .ToList();

        // Also hit when no row succeeded, because an empty buffer leaves nothing to write.
        if (requiredUpdatesOnly.Count == 0)
        {
            return ErrorCode.CsvImportNothingToImport;
        }

        // 2500 updates give three calls, with 1000, 1000 and 500 values.
        foreach (var chunk in requiredUpdatesOnly.Chunk(1000))
        {
            await storedPropertyDeviceGroupValueService.UpsertDeviceGroupValuesAsync(context, chunk, true);
        }

        // Runs once with the full list after every chunk is written.
        await storedPropertyDeviceGroupValueService.OnUpsertValuesCompleted(requiredUpdatesOnly);

        return null;
    }

    /// <summary>
    /// This is an ordinal, case-sensitive comparison, so "ON" against a stored "on" still counts as
    /// a change and is written.
    /// </summary>
    private static bool SamePropertyValue(string? a, string? b) => a == b;

    public void LogForAudit(ImportCounts importContext, bool success)
    {
        // The trailing true is the one difference from the type-level strategy, which passes false
        // to the same call.
        auditLoggingService.BulkImportStoredPropertyValuesCompleted(
            success,
            importContext.SuccessCount,
            importContext.FailedCount,
            userId,
            true);
    }

    /// <summary>
    /// The checks run in order: path, permission, attribute name, then value. The first failure
    /// sets the error code, and groupIds may already be filled when a later check fails.
    /// </summary>
    private bool ValidateStoredPropertyRecord(
        ParsedGroupLevelPropertyValuesRow row,
        [NotNullWhen(true)] out IEnumerable<int>? groupIds,
        [NotNullWhen(true)] out Dratavo.Connect.ProtocolDefinitions.Models.Profile.ProfileProperty? storedProperty,
        out BulkImportValuesErrorCode valuesErrorCode)
    {
        groupIds = [];
        storedProperty = null;

        if (string.IsNullOrWhiteSpace(row.groupFullPath))
        {
            valuesErrorCode = BulkImportValuesErrorCode.InvalidGroupPath;
            return false;
        }

        // Slashes are trimmed at both ends and one is put back in front, so "A/B/", "/A/B" and
        // "//A/B" all become "/A/B".
        var normalizedGroupPath = "/" + row.groupFullPath.Trim('/');
        if (!groupPathToGroupIdMap.TryGetValue(normalizedGroupPath, out groupIds))
        {
            valuesErrorCode = BulkImportValuesErrorCode.InvalidGroupPath;
            return false;
        }

        // The path fails if even one of its group ids is not allowed for the user.
        if (groupIds.Any(e => !allowedGroupIds.Contains(e)))
        {
            valuesErrorCode = BulkImportValuesErrorCode.ForbiddenDeviceGroup;
            return false;
        }

        storedProperty = deviceTypesInMemoryService.GetGroupLevelStoredPropertyByName(row.propertyName);
        if (storedProperty == null)
        {
            valuesErrorCode = BulkImportValuesErrorCode.InvalidPropertyName;
            return false;
        }

        // A blank value is rejected here, whereas the type-level import treats an empty value as a
        // delete. The validator may rewrite the value through ref. Its own error code is replaced
        // by InvalidPropertyValue.
        if (string.IsNullOrWhiteSpace(row.propertyValue)
            || !StoredPropertyHelper.IsPropertyValueValid(ref row.propertyValue!, storedProperty.Type, out valuesErrorCode))
        {
            valuesErrorCode = BulkImportValuesErrorCode.InvalidPropertyValue;
            return false;
        }

        // On success, Unknown is used as the no-error value.
        valuesErrorCode = BulkImportValuesErrorCode.Unknown;
        return true;
    }

    /// <summary>
    /// The row is built with a null type and the Unknown error code, and ProcessRowAsync then
    /// overwrites both when it knows more. A null parsedRow gives null fields.
    /// </summary>
    public FailedImportGroupLevelPropertyValuesRow ParsedRowToFailedRow(
        ParsedGroupLevelPropertyValuesRow? parsedRow,
        int rowNumber)
    {
        return new FailedImportGroupLevelPropertyValuesRow(
            rowNumber,
            parsedRow?.groupFullPath,
            parsedRow?.propertyName,
            parsedRow?.propertyValue,
            Dratavo.Connect.Common.Definitions.DataTypes.PropertyType.@null,
            BulkImportValuesErrorCode.Unknown);
    }
}

/// <summary>
/// propertyValue stays writable because validation passes it by ref and may replace it.
/// </summary>
public class ParsedGroupLevelPropertyValuesRow(
    string groupFullPath,
    string propertyName,
    string propertyValue)
{
    public readonly string groupFullPath = groupFullPath;
    public readonly string propertyName = propertyName;
    public string propertyValue = propertyValue;
}
