/*
 * Outcomes reported by archival and truncation runs. Success is the zero value, so a
 * default-initialized code reads as success.
 */
namespace Dratavo.Connect.Common.Archival
{
	public enum ArchivalStatusCode
	{
		Success,
		DiskSpaceExceeded,
		UserPermissionError,
		GenericArchivalError,
		InvalidFilePathForArchival,
		GenericIOError,
		ArchivalNotRequired,
		InvalidInput,
		CompressionFailureForLogs,
		DeletionFailedForLogs,
        SqlTableNotPartitioned,
        OperationCancelled,
		ArchiveCompressionFailure,
		ArchiveDeletionFailure,
		CompressionFailure,
		CsvCreationFailure,
		DeletionFailure,
		TruncationFailure,
	}
}
