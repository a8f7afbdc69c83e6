/*
 * Drains a directory of zipped log files to the logging service oldest first, then syncs the local
 * log level with the level the service returns. UploadLogs only enqueues a run, and the queue
 * calls the upload routine with the directory fixed at construction. A semaphore shared by all
 * instances lets one run proceed at a time. Each file is retried with doubling waits and deleted
 * once sent. When nothing is pending, the level is polled at most every 10 seconds.
 */
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.ActionQueue;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.LoggingService.Client.Buffer;
using Dratavo.IoT.LoggingService.Utilities.Telemetry;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Threading;

namespace Dratavo.IoT.LoggingService.Client.Network
{
    internal class OldestFirstLogFilesUploader : ILogFilesUploader
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// This is the retry ceiling: waits of 1, 2, 4, 8, 16, 32 and 64 seconds pass the check,
        /// and the next wait of 128000 ms exceeds it. That gives 7 attempts and about 127 seconds
        /// of sleep per file.
        /// </summary>
        private const int TwoMinutes = 120_000;
        private const int MaxPendingFileCount = 100_000;

        private readonly ILoggingServiceApiClient loggingServiceApiClient;

        private readonly ActionQueueFixedArgumentAsync<string> uploadQueue;
        
        /// <summary>
        /// The semaphore is static, so runs from every uploader instance in the process are
        /// serialized, not just runs of this one.
        /// </summary>
        private static readonly SemaphoreSlim UploadLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// This starts at the default DateTimeOffset, so the first idle run fetches the level at
        /// once.
        /// </summary>
        private DateTimeOffset lastLevelFetchUTC;

        public OldestFirstLogFilesUploader(ILoggingServiceApiClient loggingServiceApiClient,
            string logsPath)
        {
            this.loggingServiceApiClient = loggingServiceApiClient;

            uploadQueue = new ActionQueueFixedArgumentAsync<string>(UploadArchivedLogsGetSystemLogLevelAsync, logsPath);
        }

        public void Close()
        {
            uploadQueue.Dispose();
        }

        public void UploadLogs()
        {
            uploadQueue.Append();
        }

        /// <summary>
        /// Uploads all the log files from oldest to newest and then updates the local log level from the server.
        /// </summary>
        /// <param name="directory">Directory holding the log files to upload.</param>
        private async Task UploadArchivedLogsGetSystemLogLevelAsync(string directory)
        {
            using (await UploadLock.LockAsync().ConfigureAwait(false))
            using (LogClientTelemetryHub.Instance?.StartUploading())
            {
                var directoryInfo = new DirectoryInfo(directory);
                var allZipFiles = directoryInfo.GetFiles("*.zip");
                // Sorting by CreationTime makes files go out in the order they were produced.
                var oldestFirst = allZipFiles.OrderBy(p => p.CreationTime).ToArray();

                var files = DiscardPendingFilesIfMaxReached(oldestFirst);

                string systemLogLevel = null;
                if (files.Count > 0)
                {
                    Log.Debug("Uploading log files. Count = {LogFileCount}", files.Count);
                    foreach (var file in files)
                    {
                        Log.Debug("Uploading log file Name = {LogFileName}, Size(bytes) = {LogFileSize}", file.Name, file.Length);

                        var logLevel = await UploadLogsExponentialRetryAsync(file).ConfigureAwait(false);
                        // An empty or null result, from exhausted retries or a zero-length file,
                        // ends the whole run. Any later files wait for the next UploadLogs call.
                        if (!string.IsNullOrEmpty(logLevel))
                        {
                            Log.Debug("Successfully uploaded log file {Name}", file.Name);
                        }
                        else
                        {
                            return;
                        }

                        // Only the level returned for the first file is kept.
                        systemLogLevel ??= logLevel;
                    }
                }
                else
                {
                    if (DateTimeOffset.UtcNow > lastLevelFetchUTC.AddSeconds(10))
                    {
                        try
                        {
                            systemLogLevel = await loggingServiceApiClient.GetSystemLogLevelAsync().ConfigureAwait(false);
                            // The timestamp moves only on success, so a failed fetch is tried
                            // again on the next idle run.
                            lastLevelFetchUTC = DateTimeOffset.UtcNow;
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, "Fail to get latest system log level");
                        }
                    }
                }

                if (!string.IsNullOrEmpty(systemLogLevel))
                {
                    LogLevelUpdater.UpdateLocalLogLevelsIfDifferent(systemLogLevel);
                }
            }
        }

        /// <summary>
        /// Each failure is logged, then the thread sleeps and the wait doubles. After the last
        /// allowed wait, the final exception is logged and null is returned.
        /// </summary>
        private async Task<string> UploadLogsExponentialRetryAsync(FileInfo file)
        {
            var waitTime = 1000;
            Exception exception = null;

            while (waitTime <= TwoMinutes)
            {
                try
                {
                    return await UploadLogFileDeleteFileAsync(file).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    exception = e;
                    Log.Warning("Attempt to upload log file {FileFullName} failed, retrying in {WaitTime}ms.", file.FullName, waitTime);

                    Thread.Sleep(waitTime);
                    waitTime = waitTime * 2;
                }
            }

            Log.Error(exception, "Log file {FileFullName} upload failed. Max retry count exceeded.", file.FullName);

            return null;
        }

        private async Task<string> UploadLogFileDeleteFileAsync(FileInfo file)
        {
            string serverLogLevel = null;

            // A zero-length file is not sent: it is deleted and yields null, which stops the
            // calling loop.
            if (file.Length > 0)
            {
                using var fileStream = file.FullName.OpenAsyncRead();
                serverLogLevel = await loggingServiceApiClient.UploadLogFileAsync(fileStream)
                    .ConfigureAwait(false);
            }

            // The file is deleted only after the upload returns. If the upload throws, this line
            // is skipped and the file stays for the next attempt.
            file.Delete();

            return serverLogLevel;
        }

        private static ArraySegment<FileInfo> DiscardPendingFilesIfMaxReached(FileInfo[] files)
        {
            // For example, 100,250 pending files give a discardCount of 250, so the 250 oldest are
            // deleted and the newest 100,000 are kept, still oldest first.
            var discardCount = files.Length - MaxPendingFileCount;

            if (discardCount <= 0)
            {
                return files;
            }

            var (toDiscard, remaining) = files.SplitAt(discardCount);
            Log.Warning("Number of pending log files is higher than limit={I}, discarding {DiscardCount} oldest files",
                MaxPendingFileCount, discardCount);

            foreach (var file in toDiscard)
            {
                try
                {
                    file.Delete();
                }
                catch (Exception ex)
                {
                    // A failed delete is only logged, and that file is still left out of this
                    // run's upload list.
                    Log.Warning("Failed to delete old log file {FileName}: {EMessage}", file.Name, ex.Message);
                }
            }

            return remaining;
        }
    }
}
