namespace Dratavo.Connect.ManagementServer.WebEntities.StoredProperties
{
    /// <summary>
    /// Represents a failed row during the import process
    /// </summary>
    public interface IImportFailedRow
    {
        /// <summary>
        /// The row number in the csv file that failed to import
        /// </summary>
        int RowNum { get; set; }
    }
}
