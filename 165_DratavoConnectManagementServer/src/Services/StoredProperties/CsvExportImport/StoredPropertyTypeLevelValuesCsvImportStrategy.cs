/*
 * Imports device-level custom attribute values from CSV rows holding a serial number, a device
 * type, an attribute name and a value. Unlike the group-level import, each row is applied to the
 * device cache at once rather than buffered. BeforeProcessingAsync builds the index from serial
 * number and type id to device id, and row validation needs that index, so it must run before
 * ProcessRowAsync. Each row resolves its type, device and attribute, then deletes the value if the
 * cell is empty or validates and writes it. Afterwards the touched devices get a browser
 * notification, forced group mapping and a rules run.
 */
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.GroupMappings;
using Dratavo.Connect.ManagementServer.Services.Rules;
using Dratavo.Connect.ManagementServer.Services.StoredProperties.CsvExportImport.Common;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;
using Dratavo.Connect.SemanticEngine.Parser;

using RuleFilters = Dratavo.Connect.ManagementServer.Rules.Engine2.RuleFilters;

namespace Dratavo.Connect.ManagementServer.Services.StoredProperties.CsvExportImport;

public class StoredPropertyTypeLevelValuesCsvImportStrategy(
    ISemanticTagIndexBuilder semanticTagIndexBuilder,
    IDeviceTypesInMemoryService deviceTypesInMemoryService,
    ICacheManagerDevice cacheManagerDevice,
    IAuditLoggingService auditLoggingService,
    IBrowserNotificationService browserNotificationService,
    IGroupMappingsService groupMappingsService,
    IRulesService2 rulesService2)
    : IEntityCsvImportStrategy<FailedImportTypeLevelPropertyValuesRow, ParsedTypeLevelPropertyValuesRow>
{
    public static string[] ColumnNames =
    [
        "Serial Number",
        "Device Type",
        "Custom Attribute Name",
        "Custom Attribute Value",
    ];

    public string[] Headers => ColumnNames;

    public string Title => CsvFileConstants.CustomAttributeTypeValuesHeaderPrefix;

    /// <summary>
    /// These fixed positions must match the order of ColumnNames, because ParseRow reads cells by
    /// position rather than by header name.
    /// </summary>
    private readonly int SerialNumberIndex = 0;
    private readonly int DeviceTypeIndex = 1;
    private readonly int PropertyNameIndex = 2;
    private readonly int PropertyValueIndex = 3;

    /// <summary>
    /// Only names that were found are cached, so an unknown type name is looked up again on every
    /// row that uses it.
    /// </summary>
    private Dictionary<string, int> deviceTypeNameDictionary = [];
    /// <summary>
    /// Because this is a set, a device changed by several rows is notified and re-evaluated only
    /// once.
    /// </summary>
    private HashSet<int> deviceIdsProcessed = [];
    /// <summary>
    /// Built in BeforeProcessingAsync. Each key pairs a serial number with a device type id.
    /// </summary>
    private Dictionary<Tuple<string, int>, int> index = null!;

    private int userId;

    /// <summary>
    /// Keeps the user id for cache writes and for the audit entry.
    /// </summary>
    public void Initialize(int userId, DateTimeOffset now)
    {
        this.userId = userId;
    }

    public string EntityName => "stored property values";

    public int MaxRowsCount => CsvFileConstants.MaxRowsAllowedInCsvValues;

    public Task<EntityDependencyView?> BeforeProcessingAsync()
    {
        index = semanticTagIndexBuilder.BuildIndexForSerialNumberToDeviceId();
        return Task.FromResult<EntityDependencyView?>(null);
    }

    public ParsedTypeLevelPropertyValuesRow ParseRow(string[] row)
    {
        // A row with fewer than four cells throws here.
        var serialNumber = row[SerialNumberIndex];
        var deviceTypeName = row[DeviceTypeIndex];
        var propertyName = row[PropertyNameIndex];
        var propertyValue = row[PropertyValueIndex];
        return new ParsedTypeLevelPropertyValuesRow(serialNumber, deviceTypeName, propertyName, propertyValue);
    }

    public Task<RowProcessingResult<FailedImportTypeLevelPropertyValuesRow>> ProcessRowAsync(
        ParsedTypeLevelPropertyValuesRow row,
        int rowNumber)
    {
        if (!deviceTypeNameDictionary.TryGetValue(row.deviceTypeName, out var deviceTypeId))
        {
            // The returned id is stored even when the type is not found, but the row fails before
            // that id is used.
            var (typeId, foundType) = deviceTypesInMemoryService.GetDeviceTypeIdByName(row.deviceTypeName);
            deviceTypeId = typeId;
            if (!foundType)
            {
                var failedRow = new FailedImportTypeLevelPropertyValuesRow(
                    rowNumber,
                    row.serialNumber,
                    row.deviceTypeName,
                    row.propertyName,
                    row.propertyValue,
                    Dratavo.Connect.Common.Definitions.DataTypes.PropertyType.@null,
                    BulkImportValuesErrorCode.InvalidDeviceTypeName);
                return Task.FromResult(new RowProcessingResult<FailedImportTypeLevelPropertyValuesRow>
                {
                    FailedRow = failedRow,
                    IsSuccessful = false
                });
            }

            deviceTypeNameDictionary[row.deviceTypeName] = deviceTypeId;
        }

        // Validation fails on the type id, on serial-number support, on the device lookup or on
        // the attribute name. The failed row carries a null type because the attribute may not be
        // resolved yet.
        if (!ValidateStoredPropertyRecord(
            row,
            deviceTypeId,
            out var valuesErrorCode,
            out var deviceId,
            out var storedProperty))
        {
            var failedRow = new FailedImportTypeLevelPropertyValuesRow(
                rowNumber,
                row.serialNumber,
                row.deviceTypeName,
                row.propertyName,
                row.propertyValue,
                Dratavo.Connect.Common.Definitions.DataTypes.PropertyType.@null,
                valuesErrorCode);
            return Task.FromResult(new RowProcessingResult<FailedImportTypeLevelPropertyValuesRow>
            {
                FailedRow = failedRow,
                IsSuccessful = false
            });
        }

        // An empty cell removes the attribute from the device instead of being validated. It still
        // counts as a success and marks the device as processed.
        if (row.propertyValue.IsNullOrEmpty())
        {
            cacheManagerDevice.DeleteDeviceStateProperty(storedProperty.Id, deviceId);
            deviceIdsProcessed.Add(deviceId);
            return Task.FromResult(new RowProcessingResult<FailedImportTypeLevelPropertyValuesRow>
            {
                IsSuccessful = true
            });
        }

        var type = storedProperty.Type;
        // The validator may rewrite the value through ref. On failure the row keeps the
        // validator's own error code and the attribute's type, unlike the group-level import.
        if (!StoredPropertyHelper.IsPropertyValueValid(ref row.propertyValue!, type, out valuesErrorCode))
        {
            var failedRow = new FailedImportTypeLevelPropertyValuesRow(
                rowNumber,
                row.serialNumber,
                row.deviceTypeName,
                row.propertyName,
                row.propertyValue,
                type.Type,
                valuesErrorCode);
            return Task.FromResult(new RowProcessingResult<FailedImportTypeLevelPropertyValuesRow>
            {
                FailedRow = failedRow,
                IsSuccessful = false
            });
        }

        // The write happens immediately, so rows applied earlier stay applied even when later rows
        // fail.
        cacheManagerDevice.UpdateDeviceState(
            deviceId,
            new()
            {
                { storedProperty.Id, row.propertyValue! }
            },
            null,
            userId);
        deviceIdsProcessed.Add(deviceId);

        return Task.FromResult(new RowProcessingResult<FailedImportTypeLevelPropertyValuesRow>
        {
            IsSuccessful = true
        });
    }

    public bool PartialSuccessPossible => true;

    public async Task<ErrorCode?> AfterRowsProcessedAsync()
    {
        // The notification is skipped when no device was processed, but group mapping and the
        // rules run below still get an empty list.
        if (deviceIdsProcessed.Count != 0)
        {
            browserNotificationService.SendStoredPropertyUpdateMessageToAllUsers(deviceIdsProcessed.ToList());
        }

        var deviceIds = deviceIdsProcessed.ToList();

        groupMappingsService.ExecuteGroupMappingDeviceForced(deviceIds);

        // Rules are limited to the processed devices and are tagged with the
        // stored-property-import reason.
        var ruleFilters = new RuleFilters()
        {
            deviceIds = deviceIds,
            initiator = new(Dratavo.Connect.ManagementServer.Rules.Engine2.RunRuleReason.StoredPropertyImport)
        };
        await rulesService2.RunRulesAsync(ruleFilters);
        // Always returns null, so unlike the group-level strategy this import never reports that
        // there was nothing to import.
        return null;
    }

    public void LogForAudit(ImportCounts importContext, bool success)
    {
        auditLoggingService.BulkImportStoredPropertyValuesCompleted(
            success,
            importContext.SuccessCount,
            importContext.FailedCount,
            userId,
            false);
    }

    /// <summary>
    /// The checks run in order: type id, serial-number property, device lookup, then attribute
    /// name. On failure deviceId stays -1 and storedProperty stays null.
    /// </summary>
    private bool ValidateStoredPropertyRecord(
        ParsedTypeLevelPropertyValuesRow parsedRow,
        int deviceTypeId,
        out BulkImportValuesErrorCode valuesErrorCode,
        out int deviceId,
        out Dratavo.Connect.ProtocolDefinitions.Models.Profile.ProfileProperty storedProperty)
    {
        deviceId = -1;
        storedProperty = null!;

        if (deviceTypeId == -1)
        {
            valuesErrorCode = BulkImportValuesErrorCode.InvalidDeviceTypeName;
            return false;
        }

        // A type without a serial-number property cannot be addressed by serial number, so its
        // rows fail here.
        var snProperty = deviceTypesInMemoryService.GetPropertyIdBySemanticType(deviceTypeId, DataPointSemanticType.SerialNumber);
        if (snProperty == null)
        {
            valuesErrorCode = BulkImportValuesErrorCode.SerialNumberNotApplicable;
            return false;
        }

        // For example, serial "A1" on type 7 looks up the key ("A1", 7). The same serial under
        // another type is a different key.
        var keyValue = new Tuple<string, int>(parsedRow.serialNumber, deviceTypeId);
        if (index.TryGetValue(keyValue, out var value))
        {
            deviceId = value;
        }

        // deviceId keeps its starting value of -1 when the key is not in the index.
        if (deviceId == -1)
        {
            valuesErrorCode = BulkImportValuesErrorCode.DeviceNotFound;
            return false;
        }

        // Names are matched within this type only. No match and several matches fail with
        // different codes.
        var properties = deviceTypesInMemoryService.GetDeviceTypePropertyByName(deviceTypeId, parsedRow.propertyName);
        if (properties.Count() == 0)
        {
            valuesErrorCode = BulkImportValuesErrorCode.InvalidPropertyName;
            return false;
        }
        if (properties.Count() > 1)
        {
            valuesErrorCode = BulkImportValuesErrorCode.DuplicatePropertyName;
            return false;
        }

        storedProperty = properties.First();

        valuesErrorCode = BulkImportValuesErrorCode.Unknown;
        return true;
    }

    /// <summary>
    /// Accepts null so that a row which failed to parse still gets a failed row carrying its
    /// number, with null fields.
    /// </summary>
    public FailedImportTypeLevelPropertyValuesRow ParsedRowToFailedRow(
        ParsedTypeLevelPropertyValuesRow? parsedRow,
        int rowNumber)
    {
        return new FailedImportTypeLevelPropertyValuesRow(
            rowNumber,
            parsedRow?.serialNumber,
            parsedRow?.deviceTypeName,
            parsedRow?.propertyName,
            parsedRow?.propertyValue,
            Dratavo.Connect.Common.Definitions.DataTypes.PropertyType.@null,
            BulkImportValuesErrorCode.Unknown);
    }
}

/// <summary>
/// propertyValue must stay writable because it is passed by ref to the validator, which may replace
/// it.
/// </summary>
public class ParsedTypeLevelPropertyValuesRow(
    string serialNumber,
    string deviceTypeName,
    string propertyName,
    string propertyValue)
{
    public string serialNumber = serialNumber;
    public string deviceTypeName = deviceTypeName;
    public string propertyName = propertyName;
    public string propertyValue = propertyValue;
}
