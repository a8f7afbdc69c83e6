namespace Dratavo.Connect.ManagementServer.WebEntities.StoredProperties
{
    /// <summary>
    /// Represents possible error codes for a csv import.
    /// </summary>
    public enum CsvErrorCode
    {
        /// <summary>
        /// UnknownError is zero, so an unset code reads as unknown. The explicit numbers must stay
        /// fixed.
        /// </summary>
        UnknownError = 0,
        FileSizeLimitExceeded = 1,
        EmptyFile = 2,
        InvalidFileFormat = 3,
        RowLimitExceeded = 4,
        NoContentOrInvalidHeaders = 5,
    }
}
