/*
 * Imports group-level stored property definitions from CSV rows. ParseRow maps cells by their
 * position in ColumnNames, ProcessRowAsync turns each parsed row into a StoredPropertyView or a
 * failed-row result, and AfterRowsProcessedAsync writes the collected views in one batch.
 * Initialize must run first, because every other step reads the service, context, delete flag and
 * user id it stores. Accepted views are kept in an instance list across rows, so one instance
 * serves one import. At the end, names are checked against each other, existing group properties
 * are deleted when the delete flag is set, and the list is added.
 */
using Serilog;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.StoredProperties.CsvExportImport.Common;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.StoredProperties.CsvExportImport
{
    public class StoredPropertyDefinitionsGroupLevelImportStrategy : IEntityCsvImportStrategy<FailedImportPropertyDefinitionsGroupLevelRow, PropertyDefinitionsGroupLevelParsedRow>
    {
        #region Fields

        /// <summary>
        /// Views accepted by ProcessRowAsync wait here until AfterRowsProcessedAsync checks and
        /// adds them; nothing clears the list.
        /// </summary>
        private readonly List<StoredPropertyView> storedPropertiesToCreate = [];
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// Header order of the file: ParseRow reads each cell at the index of its name here, so
        /// reordering this array changes which cell fills which field.
        /// </summary>
        public static string[] ColumnNames =
        [
            "Name",
            "Data Type",
            "Restriction Type",
            "Restriction Values",
            "Units",
            "Initial Value",
            "Ambiguity Resolution"
        ];

        #endregion

        #region Dependencies

        private IStoredPropertyServiceForImport storedPropertyServiceForImport;
        private ApplicationDbContext context;
        private bool deleteAllExisting;
        private int userId;

        /// <summary>
        /// With deleteAllExisting true, rows skip the check against existing items and all group
        /// properties are deleted before the new ones are added.
        /// </summary>
        public void Initialize(IStoredPropertyServiceForImport storedPropertyServiceForImport, ApplicationDbContext context, bool deleteAllExisting, int userId)
        {
            this.storedPropertyServiceForImport = storedPropertyServiceForImport;
            this.context = context;
            this.deleteAllExisting = deleteAllExisting;
            this.userId = userId;
        }

        #endregion

        #region Properties

        public string EntityName => "stored property definitions group level";
        public int MaxRowsCount => 100;
        public string[] Headers => ColumnNames;
        public string Title => "Custom Attribute Group Property v";

        #endregion

        #region Import functions

        public async Task<EntityDependencyView> BeforeProcessingAsync()
        {
            // Only a delete-all import asks for dependencies, of group-level properties with the
            // delete flag set; otherwise null is returned.
            if (deleteAllExisting)
            {
                return await storedPropertyServiceForImport.GetAllDependenciesAsync(context, isDeviceGroupStoredProperty: true, isDelete: true);
            }

            return null;
        }

        public PropertyDefinitionsGroupLevelParsedRow ParseRow(string[] row)
        {
            // A row with fewer than seven cells throws here; extra cells are ignored.
            return new PropertyDefinitionsGroupLevelParsedRow(
                row[Array.IndexOf(ColumnNames, "Name")],
                row[Array.IndexOf(ColumnNames, "Data Type")],
                row[Array.IndexOf(ColumnNames, "Restriction Type")],
                row[Array.IndexOf(ColumnNames, "Restriction Values")],
                row[Array.IndexOf(ColumnNames, "Units")],
                row[Array.IndexOf(ColumnNames, "Initial Value")],
                row[Array.IndexOf(ColumnNames, "Ambiguity Resolution")]);
        }

        public Task<RowProcessingResult<FailedImportPropertyDefinitionsGroupLevelRow>> ProcessRowAsync(PropertyDefinitionsGroupLevelParsedRow row, int rowNumber)
        {
            try
            {
                // Enum.TryParse is case-sensitive here, so "integer" maps to PropertyType.integer
                // while "Integer" fails as an invalid data type; a numeric string also parses.
                if (!Enum.TryParse(row.DataType, out PropertyType dataType))
                {
                    return Task.FromResult(ToFailedRowResult(row, rowNumber, ErrorCode.CsvImportInvalidDataType));
                }

                var groupStoredPropertyAttributes = new StoredPropertyDeviceGroupAttributeView
                {
                    AmbiguityResolutionValue = row.AmbiguityResolution
                };

                // Empty units and initial value become null rather than empty strings.
                var storedPropertyView = new StoredPropertyView
                {
                    Name = row.Name,
                    DefaultValue = string.IsNullOrEmpty(row.InitialValue) ? null : row.InitialValue,
                    Type = dataType,
                    UnitOfMeasure = string.IsNullOrEmpty(row.Units) ? null : row.Units,
                    DeviceGroupRelation = groupStoredPropertyAttributes
                };

                // A non-null result from TrySetRestrictions fails the row with that code.
                var restrictionError = StoredPropertyExportImportMapper.TrySetRestrictions(storedPropertyView, row.RestrictionType, row.RestrictionValues);
                if (restrictionError != null)
                {
                    return Task.FromResult(ToFailedRowResult(row, rowNumber, restrictionError));
                }

                // Any BaseException raised by validation or the duplicate check is caught below
                // and reported with its own error code.
                storedPropertyServiceForImport.ValidateStoredPropertyView(storedPropertyView);

                // The check against stored items is skipped for delete-all imports, because
                // AfterRowsProcessedAsync removes existing group properties before adding these.
                if (!deleteAllExisting && storedPropertyServiceForImport.HasDuplicates(storedPropertyView, userId, null))
                {
                    return Task.FromResult(ToFailedRowResult(row, rowNumber, ErrorCode.CsvImportDuplicateOfExistingItem));
                }

                // Repeated names inside the file are not caught per row; ValidateAgainstEachOther
                // checks the whole list later.
                storedPropertiesToCreate.Add(storedPropertyView);
                return Task.FromResult(new RowProcessingResult<FailedImportPropertyDefinitionsGroupLevelRow> { IsSuccessful = true });
            }
            catch (BaseException e)
            {
                return Task.FromResult(ToFailedRowResult(row, rowNumber, e.ErrorCode));
            }
            catch (Exception e)
            {
                // Unexpected errors are logged with the parsed row and mapped to a generic row
                // error, so the method returns a failed result instead of throwing.
                Log.Error(e, "Could not process one of the rows in the import file: {ParsedRow}", row);
                return Task.FromResult(ToFailedRowResult(row, rowNumber, ErrorCode.CsvImportRowProcessingFailedUnknownError));
            }
        }

        /// <summary>
        /// The failed result echoes the row's cells; with no error code the failed row keeps its
        /// default ErrorCode.
        /// </summary>
        private RowProcessingResult<FailedImportPropertyDefinitionsGroupLevelRow> ToFailedRowResult(PropertyDefinitionsGroupLevelParsedRow parsedRow, int rowNumber, ErrorCode? errorCode = null)
        {
            var failedRow = ParsedRowToFailedRow(parsedRow, rowNumber);
            if (errorCode != null)
            {
                failedRow.ErrorCode = errorCode.Value;
            }

            return new RowProcessingResult<FailedImportPropertyDefinitionsGroupLevelRow>
            {
                IsSuccessful = false,
                FailedRow = failedRow
            };
        }

        /// <summary>
        /// Null-conditional reads let a null parsed row give a failed row with only RowNum set.
        /// </summary>
        public FailedImportPropertyDefinitionsGroupLevelRow ParsedRowToFailedRow(PropertyDefinitionsGroupLevelParsedRow parsedRow, int rowNumber)
        {
            return new FailedImportPropertyDefinitionsGroupLevelRow
            {
                RowNum = rowNumber,
                Name = parsedRow?.Name,
                DataType = parsedRow?.DataType,
                RestrictionType = parsedRow?.RestrictionType,
                RestrictionValues = parsedRow?.RestrictionValues,
                Units = parsedRow?.Units,
                InitialValue = parsedRow?.InitialValue,
                AmbiguityResolution = parsedRow?.AmbiguityResolution
            };
        }

        public void LogForAudit(ImportCounts importContext, bool success)
        {
        }

        /// <summary>
        /// The in-file duplicate check runs before any deletion, so a file with repeated names
        /// leaves existing properties in place; deletion runs before the add, which the skipped
        /// per-row check for delete-all imports relies on. Null means success.
        /// </summary>
        public async Task<ErrorCode?> AfterRowsProcessedAsync()
        {
            var errorCode = ValidateAgainstEachOther();

            if (errorCode != null)
            {
                return errorCode;
            }

            if (deleteAllExisting)
            {
                try
                {
                    await storedPropertyServiceForImport.DeleteAllStoredPropertiesAsync(context, isDeviceGroupStoredProperty: true);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Could not remove existing entities before import");
                    // A failed deletion returns before the add, so no new properties are created.
                    return ErrorCode.CsvImportFailedToRemoveExistingEntitiesUnknownError;
                }
            }

            try
            {
                // All accepted views go to the service in one call; the list may be empty when
                // every row failed.
                await storedPropertyServiceForImport.AddDeviceGroupStoredPropertyAsync(context, storedPropertiesToCreate, userId);
            }
            catch (Exception e)
            {
                Log.Error(e, "Could not create imported entities");
                return ErrorCode.CsvImportFailedToCreateNewEntitiesUnknownError;
            }
            return null;
        }

        private ErrorCode? ValidateAgainstEachOther()
        {
            // Names are compared ignoring case, so "Temp", "temp" and "Level" give a set of 2
            // against 3 views and the whole import fails.
            bool hasDuplicatesInFile = storedPropertiesToCreate.Select(x => x.Name).ToHashSet(StringComparer.OrdinalIgnoreCase).Count() != storedPropertiesToCreate.Count;
            return hasDuplicatesInFile ? ErrorCode.CsvImportDuplicatesWithinTheList : null;
        }

        #endregion
    }

    public record PropertyDefinitionsGroupLevelParsedRow(
    string Name,
    string DataType,
    string RestrictionType,
    string RestrictionValues,
    string Units,
    string InitialValue,
    string AmbiguityResolution
    );
}
