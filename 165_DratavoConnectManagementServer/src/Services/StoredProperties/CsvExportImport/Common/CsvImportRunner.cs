/*
 * Runs a CSV import that parses and processes one data row at a time through a per-entity
 * strategy, then returns a BulkImportStoredPropertiesResponse with counts, failed rows and error
 * codes. An optional SemaphoreSlim is tried without waiting, so a second import that overlaps a
 * running one is turned away. The strategy is called in a fixed order: BeforeProcessingAsync, then
 * ParseRow and ProcessRowAsync for each data row, then AfterRowsProcessedAsync. CsvShapeDetector
 * drops blank rows and a leading title or header row. ImportCounts carries the tallies into
 * LogAndBuildResponse and the strategy's audit log.
 */
using System.Globalization;
using System.Reflection;
using CsvHelper;
using CsvHelper.Configuration;
using Serilog;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;

namespace Dratavo.Connect.ManagementServer.Services.StoredProperties.CsvExportImport.Common
{
    /// <summary>
    /// Core CSV import runner for one-row per transaction csv import
    /// It contains all the common mechanism except the specific strategy for each entity.
    /// </summary>
    /// <typeparam name="TFailedRow"></typeparam>
    /// <typeparam name="TParsedRow"></typeparam>
    public class CsvImportRunner<TFailedRow, TParsedRow>
        where TFailedRow: IImportFailedRow
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);

        private readonly IEntityCsvImportStrategy<TFailedRow, TParsedRow> importStrategy;
        /// <summary>
        /// When null, imports are not serialized and the acquire and release steps are skipped.
        /// </summary>
        private readonly SemaphoreSlim? semaphore;
        /// <summary>
        /// The detector keeps its own state, which only moves forward as rows are fed to it, and it
        /// is built once per runner.
        /// </summary>
        private readonly CsvShapeDetector csvShapeDetector;
        /// <summary>
        /// BulkImportAsync appends to this list and never clears it, and LogAndBuildResponse hands
        /// the same list instance to the response.
        /// </summary>
        public List<TFailedRow> FailedRows { get; set; } = [];
        
        public CsvImportRunner(IEntityCsvImportStrategy<TFailedRow, TParsedRow> importStrategy,
            SemaphoreSlim? semaphore)
        {
            this.importStrategy = importStrategy;
            this.semaphore = semaphore;
            csvShapeDetector = new CsvShapeDetector(importStrategy.Title, importStrategy.Headers);
        }

        public async Task<BulkImportStoredPropertiesResponse<TFailedRow>> BulkImportAsync(StreamReader streamReader, CancellationToken cancellationToken)
        {
            if(semaphore != null)
            {
                // Wait(0) returns false at once when the count is zero. This path returns before
                // the try block, so a semaphore this call never acquired is not released.
                if(!semaphore.Wait(0))
                {
                    Log.Information("Csv import failed, as another operation is already in progress");
                    return new BulkImportStoredPropertiesResponse<TFailedRow>
                    {
                        Success = false,
                        DataErrorDescription =
                            new DataErrorDescription<TFailedRow> { GeneralErrorCode = ErrorCode.CsvImportAlreadyInProgress }
                    };
                }
            }

            BulkImportStoredPropertiesResponse<TFailedRow> response = new ();
            ImportCounts importContext = new ();

            try
            {
                EntityDependencyView blockingDependencies = await importStrategy.BeforeProcessingAsync();
                // A null view or a view with zero entities lets the import go ahead.
                if (blockingDependencies != null && blockingDependencies.TotalEntities > 0)
                {
                    LogAndBuildResponse(response, false, importContext, ErrorCode.CsvImportCantDeleteExistingEntities,
                        "aborted due to errors before file processing");
                    // The null-forgiving operator holds here because LogAndBuildResponse always
                    // assigns DataErrorDescription when success is false.
                    response.DataErrorDescription!.BlockingDependencies = blockingDependencies;
                    return response;
                }

                try
                {
                    CsvReader csvReader =
                        new CsvReader(streamReader, CsvImportCommonConfig);
                    bool anyContent = false;

                    while (await csvReader.ReadAsync())
                    {
                        // The token is checked only once per row. The resulting
                        // OperationCanceledException is caught by the outer handler and reported
                        // as UnknownError.
                        cancellationToken.ThrowIfCancellationRequested();
                        string[] row = csvReader.Parser.Record!;

                        if (csvShapeDetector.ShouldSkipLeadingRow(row))
                        {
                            continue;
                        }
                        anyContent = true;
                        // Only rows that are not skipped are counted. For a file with a title row,
                        // a header row and then data, the first data row becomes row 1, and that
                        // number is passed to the strategy.
                        importContext.RowCount++;

                        // With MaxRowsCount 1000, rows 1 to 1000 are processed. Row 1001 is
                        // counted as failed and the loop stops.
                        if (importContext.RowCount > importStrategy.MaxRowsCount)
                        {
                            Log.Error("File contains more than {I} rows, only {MaxRowsAllowedInCsv1} will be processed", importStrategy.MaxRowsCount,importStrategy.MaxRowsCount);
                            importContext.FailedCount++;
                            response.CsvErrorDescription = ToCsvErrorDescription(CsvErrorCode.RowLimitExceeded);
                            break;
                        }

                        TParsedRow? parsedRow = default;

                        try
                        {
                            parsedRow = importStrategy.ParseRow(row);
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, "Could not parse a CSV row");
                            response.CsvErrorDescription = ToCsvErrorDescription(CsvErrorCode.InvalidFileFormat);
                            // ParseRow threw, so parsedRow is still default, and the strategy must
                            // build a failed row from a default value.
                            TFailedRow failedRow = importStrategy.ParsedRowToFailedRow(parsedRow, importContext.RowCount);
                            FailedRows.Add(failedRow);
                            importContext.FailedCount++;
                            importContext.ExceptionOccured = true;
                            // The first unparsable row ends the read, but rows before it have
                            // already been processed.
                            break;
                        }
                        try
                        {
                            // A failed result is counted and collected, and reading goes on with
                            // the next row.
                            RowProcessingResult<TFailedRow> result = await importStrategy.ProcessRowAsync(parsedRow, importContext.RowCount);

                            if (result.IsSuccessful)
                            {
                                importContext.SuccessCount++;
                            }
                            else
                            {
                                importContext.FailedCount++;
                                FailedRows.Add(result.FailedRow);
                            }

                        }
                        catch (Exception e)
                        {
                            Log.Error(e, "Exception in processing the record");
                            // A processing exception fails only this row. It does not set
                            // ExceptionOccured, so the loop continues.
                            TFailedRow failedRow = importStrategy.ParsedRowToFailedRow(parsedRow, importContext.RowCount);
                            FailedRows.Add(failedRow);
                            importContext.FailedCount++;
                        }

                        // The value is reset so a value from this row can never reach the next
                        // row's failure handling.
                        parsedRow = default;
                    }

                    // This is false when every row was skipped, as with an empty file or one
                    // holding only a title, a header or blank lines. The return skips
                    // LogAndBuildResponse, so no audit entry is written.
                    if (anyContent == false)
                    {
                        response.Success = false;
                        // ??= keeps any earlier CSV error code, such as RowLimitExceeded, instead of
                        // replacing it with NoContentOrInvalidHeaders.
                        response.CsvErrorDescription ??= ToCsvErrorDescription(CsvErrorCode.NoContentOrInvalidHeaders);
                        return response;
                    }
                }
                catch (Exception e)
                {
                    // This handler catches CsvHelper read errors and cancellation, which leave the
                    // loop early.
                    Log.Error(e, "Error when parsing a CSV row during entities import");
                    response.CsvErrorDescription = ToCsvErrorDescription(CsvErrorCode.UnknownError);
                    importContext.ExceptionOccured = true;
                }

                // A CSV-level error with no successful rows aborts the run. With some successes,
                // for example a parse error on row 5 after 4 good rows, the run falls through to
                // the checks below.
                if (response.CsvErrorDescription != null && importContext.SuccessCount == 0)
                {
                    LogAndBuildResponse(response, false, importContext, null, "aborted due to row parsing errors");
                    // LogAndBuildResponse has just filled this in, and it is cleared here.
                    response.DataErrorDescription = null;     // row-level data errors do not make any sense in this case
                    return response;
                }

                // The interface defaults this to false, so unless a strategy overrides it, any
                // failed row rejects the whole import before AfterRowsProcessedAsync runs.
                if (importStrategy.PartialSuccessPossible == false)
                {
                    if (importContext.ExceptionOccured || importContext.FailedCount > 0)
                    {
                        return LogAndBuildResponse(response, false, importContext,
                            ErrorCode.CsvImportAbortedAfterFailedProcessing,
                            "aborted due to row processing errors");
                    }
                }

                // In partial-success mode this still runs when some rows failed.
                ErrorCode? afterRowsProcessingErrorCode = await importStrategy.AfterRowsProcessedAsync();
                if (importContext.ExceptionOccured || importContext.FailedCount != 0 || afterRowsProcessingErrorCode.HasValue)
                {
                    return LogAndBuildResponse(response, false, importContext,
                        afterRowsProcessingErrorCode, "completed with after-processing errors");
                }
                return LogAndBuildResponse(response, true, importContext, null, "completed successfully");
            }
            finally
            {
                semaphore?.Release();
            }
        }

        /// <summary>
        /// MaxFileSize is only reported to the client, and nothing here checks the stream's size.
        /// </summary>
        private CsvErrorDescription ToCsvErrorDescription(CsvErrorCode errorCode) => new()
        {
            CsvErrorCode = errorCode,
            MaxFileSize = 100_000_000,
            MaxRows = importStrategy.MaxRowsCount
        };

        /// <summary>
        /// The response is changed in place and also returned. On success DataErrorDescription is
        /// left as it was.
        /// </summary>
        private BulkImportStoredPropertiesResponse<TFailedRow> LogAndBuildResponse(BulkImportStoredPropertiesResponse<TFailedRow> response, bool success,
            ImportCounts importContext, ErrorCode? errorCode, string statusForLog)
        {
            Log.Information("Bulk import of {EntityName} {StatusForLog}, success:{ResponseSuccess}, successCount={SuccessCount}, failedCount={FailedCount}",
                importStrategy.EntityName, statusForLog, success, importContext.SuccessCount, importContext.FailedCount);
            // The audit log is written on every path through this method, whether it succeeds or
            // fails.
            importStrategy.LogForAudit(importContext, success);

            response.Success = success;
            response.SuccessCount = importContext.SuccessCount;
            if (!success)
            {
                response.DataErrorDescription = new DataErrorDescription<TFailedRow>
                {
                    SuccessCount = importContext.SuccessCount,
                    FailedCount = importContext.FailedCount,
                    FailedRows = FailedRows,
                    GeneralErrorCode = errorCode,
                };
            }

            return response;
        }

        /// <summary>
        /// The static config is shared by every runner. Fields are trimmed of surrounding
        /// whitespace and split on commas, with invariant culture.
        /// </summary>
        private static CsvConfiguration CsvImportCommonConfig = new (CultureInfo.InvariantCulture)
        {
            TrimOptions = TrimOptions.Trim,
            Delimiter = ","
        };

    }

    /// <summary>
    /// The tallies for one BulkImportAsync call. RowCount includes a row counted over the limit.
    /// </summary>
    public class ImportCounts
    {
        public int SuccessCount { get; set; }
        public int FailedCount { get; set; }
        public int RowCount { get; set; }
        public bool ExceptionOccured { get; set; }
    }
}
