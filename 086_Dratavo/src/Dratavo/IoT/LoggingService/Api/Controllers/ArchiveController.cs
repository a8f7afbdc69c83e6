/*
 * Handles a POST to api/archive that runs up to three archival steps on the Logs table's archive
 * folder and returns a list of status codes. The CSV export runs only when both input flags are
 * true. Compressing older archives and deleting old ones run on every non-null request, whatever
 * those flags say. Export adds whatever code the database service returns, but the other two steps
 * add a code only when they fail. The list is therefore empty when export is skipped and both file
 * steps succeed.
 */
using log4net;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Archival;
using Dratavo.IoT.LoggingService.Database;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Http;

namespace Dratavo.IoT.LoggingService.Api.Controllers
{
    /// <summary>
    /// Archive Controller.
    /// </summary>
    public class ArchiveController : ApiController
    {
        private readonly ILogDatabaseService LogDatabaseService;
        private readonly IArchivalUtilities ArchivalUtilities;

        /// <summary>
        /// Constructor of ArchiveController.
        /// </summary>
        /// <param name="logDatabaseService">
        /// The log database service.
        /// </param>
        /// <param name="archivalUtilities">
        /// The archival utilities.
        /// </param>
        public ArchiveController(ILogDatabaseService logDatabaseService, IArchivalUtilities archivalUtilities)
        {
            LogDatabaseService = logDatabaseService;
            ArchivalUtilities = archivalUtilities;
        }

        /// <summary>
        /// Archives the logs table to csv files, compresses older archives and deletes old archives.
        /// </summary>
        /// <param name="archivalInput">
        /// The archival input.
        /// </param>
        [Route("api/archive")]
        [HttpPost]
        public List<ArchivalStatusCode> ArchiveSqlDataToCsv([FromBody] ArchivalInput archivalInput)
        {
            Log.Debug("Archiving logs table ");
            var tableName = "Logs";
            var ArchivalStatusCodeList = new List<ArchivalStatusCode>();

            // A missing or unbindable body ends the request here with only InvalidRequest, and
            // none of the three steps runs.
            if (archivalInput == null)
            {
                Log.Error("Received invalid upload request for log archival");
                ArchivalStatusCodeList.Add(ArchivalStatusCode.InvalidRequest);
                return ArchivalStatusCodeList;
            }

            // Each flag is nullable, and a missing value counts as false. For example, LogsEnabled
            // true with ArchiveEnabled null skips the export.
            if (archivalInput.LogsEnabled.HasValue && archivalInput.LogsEnabled.Value && archivalInput.ArchiveEnabled.HasValue && archivalInput.ArchiveEnabled.Value)
            {
                ArchivalStatusCodeList.Add(LogDatabaseService.ArchiveSqlDataToCsv(Dratavo.IoT.Common.LocalSettings.Paths.GetPathForArchive(tableName), archivalInput.MaxSizeInGB, archivalInput.TimeValue, tableName));
            }

            // This step runs even when the export above was skipped, so it works on archives
            // already on disk.
            if (!ArchivalUtilities.CompressOlderArchivedFiles(LocalSettings.Paths.GetPathForArchive(tableName)))
            {
                Log.Error("Could not compress logs archived csv files");
                ArchivalStatusCodeList.Add(ArchivalStatusCode.CompressionFailed);
            }


            // Every deletion setting is passed through unchanged, and DeleteArchivedFiles itself
            // decides, from the DeleteArchives flag and the time values, whether anything is
            // removed.
            if (!ArchivalUtilities.DeleteArchivedFiles(archivalInput.DeleteArchives, archivalInput.DaysConvertedFromTimeUnit, archivalInput.DeleteArchivalTimeValue, archivalInput.DeleteArchivalTimeUnitInString, LocalSettings.Paths.GetPathForArchive(tableName)))
            {
                Log.Error("Could not delete logs archived zip files");
                ArchivalStatusCodeList.Add(ArchivalStatusCode.DeletingOldFilesFailed);
            }

            // Codes appear in step order: export, then compression, then deletion.
            return ArchivalStatusCodeList;
        }

        #region Private Variables

        // The log variable
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
