using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;

namespace Dratavo.Connect.ManagementServer.Services.StoredProperties.CsvExportImport.Common
{
    public interface IEntityCsvImportStrategy<TFailedRow, TParsedRow>
        where TFailedRow : IImportFailedRow
    {
        string EntityName { get; }
        string[] Headers { get; }
        string Title { get; }

        /// <summary>
        /// The runner processes at most this many data rows. The next row fails the import with
        /// TooBigFile.
        /// </summary>
        int MaxRowsCount { get; }

        /// <summary>
        /// This method is called before any rows are read from the CSV file.
        /// </summary>
        /// <returns> list of entities blocking or affecting further processing. Return null or empty list if no blocking or affecting entities </returns>
        Task<EntityDependencyView> BeforeProcessingAsync();

        TParsedRow ParseRow(string[] row);

        /// <summary>
        /// Process each parsed row.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="rowNumber"></param>
        /// <returns></returns>
        Task<RowProcessingResult<TFailedRow>> ProcessRowAsync(TParsedRow row, int rowNumber);
        /// <summary>
        /// Also called with a default parsedRow when ParseRow throws.
        /// </summary>
        TFailedRow ParsedRowToFailedRow(TParsedRow parsedRow, int rowNumber);
        void LogForAudit(ImportCounts importContext, bool success);

        /// <summary>
        /// Called after all rows have been processed.
        /// </summary>
        /// <returns> ErrorCode if errors, null otherwise </returns>
        Task<ErrorCode?> AfterRowsProcessedAsync();

        /// <summary>
        /// A default interface member. When it is false, any failed row fails the whole import.
        /// </summary>
        public bool PartialSuccessPossible => false;
    }

    public class RowProcessingResult<TFailedRow>
    {
        public bool IsSuccessful { get; set; }
        /// <summary>
        /// Read only when IsSuccessful is false. It is then added to the runner's failed rows.
        /// </summary>
        public TFailedRow FailedRow { get; set; }
    }
}
