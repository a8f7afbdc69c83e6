/*
 * Imports device-type-level stored property definitions from CSV in phases: BeforeProcessingAsync,
 * then ParseRow and ProcessRowAsync for each row, then AfterRowsProcessedAsync. Initialize must
 * run first, because the service and context fields stay null until it sets them. Each phase reads
 * state left by the one before: managedPropertyIds from BeforeProcessingAsync feeds the duplicate
 * check and the delete, and storedPropertiesToCreate from the row phase is saved at the end. Rows
 * that fail come back as failed-row results carrying their raw text and an error code, and are
 * never queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.StoredProperties.CsvExportImport.Common;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;

namespace Dratavo.Connect.ManagementServer.Services.StoredProperties.CsvExportImport;

public class StoredPropertyDefinitionsTypeLevelImportStrategy(
    IDeviceTypesInMemoryService deviceTypesInMemoryService
) : IEntityCsvImportStrategy<
    FailedImportPropertyDefinitionsTypeLevelRow,
    PropertyDefinitionsTypeLevelParsedRow
>
{
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Gives the expected header order; ParseRow reads each field at the index its name has here,
    /// so CSV columns must appear in exactly this order.
    /// </summary>
    public static string[] ColumnNames =
    [
        "Name",
        "Device Types",
        "Data Type",
        "Action Name",
        "Restriction Type",
        "Restriction Values",
        "Units",
        "Initial Value",
    ];

    /// <summary>
    /// Stays null until Initialize sets it, so any phase run before Initialize fails when it uses
    /// this field.
    /// </summary>
    private IStoredPropertyServiceForImport storedPropertyServiceForImport = null!;
    private ApplicationDbContext context = null!;
    private bool deleteAllExisting;
    private int userId;

    /// <summary>
    /// Caches device type name to id across all rows, so each distinct name goes to the in-memory
    /// service once; keys are matched exactly as written, case-sensitive and untrimmed.
    /// </summary>
    private Dictionary<string, int> deviceTypeNameDictionary = new();
    /// <summary>
    /// Maps stored property Id to PropertyId for the non-readonly device-type properties that will
    /// be replaced; it is filled only when deleteAllExisting is set and stays empty otherwise.
    /// </summary>
    private Dictionary<int, string> managedPropertyIds = new();
    /// <summary>
    /// Collects views from rows that passed every per-row check; AfterRowsProcessedAsync saves them
    /// in one call.
    /// </summary>
    List<StoredPropertyView> storedPropertiesToCreate = new();

    public void Initialize(
        IStoredPropertyServiceForImport storedPropertyServiceForImport,
        ApplicationDbContext context,
        bool deleteAllExisting,
        int userId
    )
    {
        this.storedPropertyServiceForImport = storedPropertyServiceForImport;
        this.context = context;
        this.deleteAllExisting = deleteAllExisting;
        this.userId = userId;
    }

    public string EntityName => "stored property definitions device type level";
    public int MaxRowsCount => 100;

    public string[] Headers => ColumnNames;

    public string Title => CsvFileConstants.CustomAttributeTypeDefinitionsHeaderPrefix;

    /// <summary>
    /// When deleteAllExisting is set, loads every device-type stored property, records the
    /// non-readonly ones, and returns the dependencies found for their ids; otherwise it returns
    /// null and leaves managedPropertyIds empty.
    /// </summary>
    public async Task<EntityDependencyView?> BeforeProcessingAsync()
    {
        if (deleteAllExisting)
        {
            var managedProperties =
                await storedPropertyServiceForImport.GetAllAsync(
                    context,
                    StoredPropertyTypeEnum.DeviceType
                );

            // DistinctBy on Id stops ToDictionary from throwing if a property comes back twice;
            // readonly properties are left out of both the dependency query and the later delete.
            managedPropertyIds = managedProperties.Where(x => !x.Readonly)
                .DistinctBy(x => x.Id)
                .ToDictionary(x => x.Id, x => x.PropertyId);

            return await storedPropertyServiceForImport.GetAllDependenciesAsync(
                context,
                false,
                true,
                false,
                managedPropertyIds.Keys.ToArray()
            );
        }

        return null;
    }

    /// <summary>
    /// Picks each field by its position in ColumnNames, so the row must follow that order; a row
    /// with fewer than eight fields throws IndexOutOfRangeException.
    /// </summary>
    public PropertyDefinitionsTypeLevelParsedRow ParseRow(string[] row)
    {
        return new PropertyDefinitionsTypeLevelParsedRow(
            row[Array.IndexOf(ColumnNames, "Name")],
            row[Array.IndexOf(ColumnNames, "Device Types")],
            row[Array.IndexOf(ColumnNames, "Data Type")],
            row[Array.IndexOf(ColumnNames, "Action Name")],
            row[Array.IndexOf(ColumnNames, "Restriction Type")],
            row[Array.IndexOf(ColumnNames, "Restriction Values")],
            row[Array.IndexOf(ColumnNames, "Units")],
            row[Array.IndexOf(ColumnNames, "Initial Value")]
        );
    }

    /// <summary>
    /// Checks one row and queues its view on success, running synchronously inside a completed
    /// Task. Failures are returned, not thrown: a BaseException keeps its own error code, and any
    /// other exception is logged and reported as an unknown error.
    /// </summary>
    public Task<RowProcessingResult<FailedImportPropertyDefinitionsTypeLevelRow>> ProcessRowAsync(
        PropertyDefinitionsTypeLevelParsedRow row,
        int rowNumber
    )
    {
        try
        {
            // Names are split on commas without trimming, so "A, B" looks up " B" with its leading
            // space; the HashSet drops a type named twice in one row.
            var deviceTypeNames = row.DeviceTypes.Split(",");
            var deviceIds = new HashSet<int>();

            foreach (var name in deviceTypeNames)
            {
                // An unknown name fails the row at once and is not cached; every id the lookup
                // does report is cached, including -1, so later rows reuse it.
                if (!deviceTypeNameDictionary.TryGetValue(name, out var id))
                {
                    var tuple = deviceTypesInMemoryService.GetDeviceTypeIdByName(name);
                    id = tuple.Item1;
                    if (!tuple.Item2)
                    {
                        return Task.FromResult(
                            ToFailedRowResult(
                                row,
                                rowNumber,
                                ErrorCode.CsvImportInvalidDeviceType
                            )
                        );
                    }

                    deviceTypeNameDictionary[name] = id;
                }

                deviceIds.Add(id);
            }

            // An id of -1 fails the row with the not-unique name error; this runs only after every
            // name resolves, so an unknown name anywhere in the list is reported first.
            if (deviceIds.Contains(-1))
                return Task.FromResult(ToFailedRowResult(row, rowNumber,
                    ErrorCode.ExportImportDeviceTypeNameNotUniqueErrorCode));

            // Enum.TryParse is case-sensitive here and also accepts numeric text, so "1" parses
            // even if no member has that value.
            if (!Enum.TryParse(row.DataType, out PropertyType type))
            {
                return Task.FromResult(
                    ToFailedRowResult(
                        row,
                        rowNumber,
                        ErrorCode.CsvImportInvalidDataType
                    )
                );
            }

            var deviceTypeRelation = new StoredPropertyDeviceTypeViaActionView
            {
                DeviceTypeIds = deviceIds.ToArray(),
                ActionName = row.ActionName,
            };

            // Empty Units and Initial Value cells become null rather than empty strings.
            var storedPropertyView = new StoredPropertyView
            {
                Name = row.Name,
                ActionName = row.ActionName,
                DefaultValue = string.IsNullOrEmpty(row.InitialValue) ? null : row.InitialValue,
                Type = type,
                UnitOfMeasure = string.IsNullOrEmpty(row.Units) ? null : row.Units,
                DeviceTypeRelation = deviceTypeRelation,
            };

            // Sets Enum or Range on the view as a side effect; a returned code fails the row, and
            // the view is discarded.
            var restrictionError = StoredPropertyExportImportMapper.TrySetRestrictions(
                storedPropertyView,
                row.RestrictionType,
                row.RestrictionValues
            );

            if (restrictionError.HasValue)
            {
                return Task.FromResult(ToFailedRowResult(row, rowNumber, restrictionError));
            }

            // If validation or the duplicate check throws a BaseException, the catch below turns
            // it into this row's failure code.
            storedPropertyServiceForImport.ValidateStoredPropertyView(storedPropertyView);

            // This list holds the properties slated for deletion only if BeforeProcessingAsync ran
            // first; without deleteAllExisting, null is passed.
            var relevantPropertyIdentifiers = deleteAllExisting
                ? managedPropertyIds.Values.ToArray()
                : null;

            if (
                storedPropertyServiceForImport.HasDuplicates(
                    storedPropertyView,
                    userId,
                    relevantPropertyIdentifiers
                )
            )
            {
                return Task.FromResult(
                    ToFailedRowResult(row, rowNumber, ErrorCode.CsvImportDuplicateOfExistingStoredProperty)
                );
            }

            storedPropertiesToCreate.Add(storedPropertyView);
            return Task.FromResult(new RowProcessingResult<FailedImportPropertyDefinitionsTypeLevelRow>
            {
                IsSuccessful = true
            });
        }
        catch (BaseException ex)
        {
            return Task.FromResult(ToFailedRowResult(row, rowNumber, ex.ErrorCode));
        }
        catch (Exception ex)
        {
            Log.Error(
                ex,
                "Could not process one of the rows in the import file: {ParsedRow}",
                row
            );

            return Task.FromResult(
                ToFailedRowResult(
                    row,
                    rowNumber,
                    ErrorCode.CsvImportRowProcessingFailedUnknownError
                )
            );
        }
    }

    public void LogForAudit(ImportCounts? importContext, bool success) { }

    /// <summary>
    /// Runs the cross-row duplicate check before any deletion, so a file with internal duplicates
    /// leaves stored data untouched. It then deletes the managed properties if requested and
    /// creates every queued view. A failed delete returns its error without attempting creation.
    /// </summary>
    public async Task<ErrorCode?> AfterRowsProcessedAsync()
    {
        var errorCode = ValidateAgainstEachOther();
        if (errorCode.HasValue) return errorCode;

        if (deleteAllExisting)
        {
            try
            {
                await storedPropertyServiceForImport.DeleteAllStoredPropertiesAsync(
                    context,
                    false,
                    false,
                    managedPropertyIds.Keys.ToArray()
                );
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not remove existing entities before import");
                return ErrorCode.CsvImportFailedToRemoveExistingEntitiesUnknownError;
            }
        }

        try
        {
            await storedPropertyServiceForImport.AddDeviceTypeStoredPropertyAsync(
                context,
                storedPropertiesToCreate,
                userId
            );
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Could not create imported entities");
            return ErrorCode.CsvImportFailedToCreateNewEntitiesUnknownError;
        }

        return null;
    }

    private ErrorCode? ValidateAgainstEachOther()
    {
        // Groups queued views by name ignoring case and, for each name used more than once,
        // gathers all their DeviceTypeIds into one sequence.
        var potentialDuplicateStoredProperties = storedPropertiesToCreate
            .GroupBy(x => x.Name, StringComparer.OrdinalIgnoreCase)
            .Where(g => g.Count() > 1)
            .Select(g => g.SelectMany(x => x.DeviceTypeIds));

        if (!potentialDuplicateStoredProperties.Any())
        {
            return null;
        }

        // Adds each id's derived types to the group's own ids; a repeated id means two same-named
        // rows reach one device type directly or through inheritance. Example: views named Temp
        // with DeviceTypeIds 1 and temp with 2, where 2 derives from 1, give 1, 2 and the derived
        // 2, so 2 repeats and the list error is returned.
        foreach (var duplicates in potentialDuplicateStoredProperties)
        {
            IEnumerable<int> deviceTypesWithDerivedTypes = duplicates.SelectMany(x => 
                deviceTypesInMemoryService.GetDerivedTypeIdsWithoutParent(x, false)
            );
            
            if (duplicates.Concat(deviceTypesWithDerivedTypes).ToList().HasDuplicates())
            {
                return ErrorCode.CsvImportDuplicatesWithinTheList;
            }
        }
        
        return null;
    }

    /// <summary>
    /// Builds a failed result that echoes the row's raw text; when errorCode is null, the failed
    /// row keeps its default ErrorCode.
    /// </summary>
    private RowProcessingResult<FailedImportPropertyDefinitionsTypeLevelRow> ToFailedRowResult(
        PropertyDefinitionsTypeLevelParsedRow parsedRow,
        int rowNumber,
        ErrorCode? errorCode = null
    )
    {
        var failedRow = ParsedRowToFailedRow(parsedRow, rowNumber);
        
        if (errorCode.HasValue)
        {
            failedRow.ErrorCode = errorCode.Value;
        }
        
        return new RowProcessingResult<FailedImportPropertyDefinitionsTypeLevelRow>
        {
            IsSuccessful = false,
            FailedRow = failedRow,
        };
    }
    
    /// <summary>
    /// The null-conditional reads let a null parsedRow produce a failed row carrying only the row
    /// number.
    /// </summary>
    public FailedImportPropertyDefinitionsTypeLevelRow ParsedRowToFailedRow(
        PropertyDefinitionsTypeLevelParsedRow parsedRow,
        int rowNumber
    )
    {
        return new FailedImportPropertyDefinitionsTypeLevelRow
        {
            RowNum = rowNumber,
            Name = parsedRow?.Name,
            DeviceTypes = parsedRow?.DeviceTypes,
            DataType = parsedRow?.DataType,
            ActionName = parsedRow?.ActionName,
            RestrictionType = parsedRow?.RestrictionType,
            RestrictionValues = parsedRow?.RestrictionValues,
            Units = parsedRow?.Units,
            InitialValue = parsedRow?.InitialValue,
        };
    }
}
