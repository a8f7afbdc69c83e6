/*
 * Uploads buffered zip log files from one directory to the logging service, oldest first, and
 * applies the system log level the service returns. UploadLogs only appends a run to an action
 * queue whose fixed argument is the directory. Each run holds a lock shared by all instances and
 * caps pending files at 100,000 by deleting the oldest. It then uploads each file with exponential
 * retry, deleting it once sent. The first non-empty reply becomes the local log level; otherwise
 * the level is fetched directly, at most once per ten seconds after a successful fetch.
 */
using Serilog;
using Dratavo.Connect.Common.ActionQueue;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.LoggingService.Client.Buffer;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.LoggingService.Utilities.Telemetry;

namespace Dratavo.Connect.LoggingService.Client.Network;

internal class OldestFirstLogFilesUploader : ILogFilesUploader
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Static, so only one upload pass runs at a time across all uploader instances in the process.
    /// </summary>
    private static readonly SemaphoreSlim UploadLock = new SemaphoreSlim(1, 1);
    private const int TwoMinutes = 2 * 60 * 1000; // 2 minutes in milliseconds, upper bound for the retry wait time
    private const int MaxPendingFileCount = 100_000;

    private readonly ILoggingServiceApiClient loggingServiceApiClient;
    private readonly ActionQueueFixedArgumentAsync<string> uploadQueue;
    /// <summary>
    /// Starting at MinValue means the first level fetch is never throttled.
    /// </summary>
    private DateTimeOffset lastLevelFetchUTC = DateTimeOffset.MinValue;

    public OldestFirstLogFilesUploader(ILoggingServiceApiClient loggingServiceApiClient, string logsPath)
    {
        this.loggingServiceApiClient = loggingServiceApiClient;
        this.uploadQueue = new ActionQueueFixedArgumentAsync<string>(UploadArchivedLogsGetSystemLogLevelAsync, logsPath);
    }

    public void Close()
    {
        uploadQueue.Dispose();
    }

    public void UploadLogs()
    {
        uploadQueue.Append();
    }

    private async Task UploadArchivedLogsGetSystemLogLevelAsync(string directory)
    {
        using (await UploadLock.LockAsync().ConfigureAwait(false))
        {
            using (LogClientTelemetryHub.Instance?.StartUploading())
            {
                var directoryInfo = new DirectoryInfo(directory);
                // Ascending CreationTime puts the oldest files first, both for upload order and
                // for discarding.
                var files = DiscardPendingFilesIfMaxReached(directoryInfo
                    .GetFiles("*.zip")
                    .OrderBy(p => p.CreationTime)
                    .ToArray());

                string systemLogLevel = null;
                if (files.Count > 0)
                {
                    Log.Debug("Uploading log files. Count = {LogFileCount}", files.Count);

                    foreach (var file in files)
                    {
                        Log.Debug("Uploading log file Name = {LogFileName}, Size(bytes) = {LogFileSize}",
                            file.Name, file.Length);

                        var updatedLogLevel = await UploadLogsExponentialRetryAsync(file).ConfigureAwait(false);
                        // A zero-length file is deleted without upload and also yields null, so it
                        // ends the pass as well.
                        if (string.IsNullOrEmpty(updatedLogLevel))
                        {
                            // Every successful upload from the Logger returns an updated LogLevel.
                            // So, if we get an empty value back, it means that our upload failed and that
                            // we should stop trying to upload more log files. We will retry later, when uploader is triggered.
                            break;
                        }

                        Log.Debug("Successfully uploaded log file {Name}", file.Name);
                        // ??= keeps the level from the first successful upload and ignores later
                        // ones.
                        systemLogLevel ??= updatedLogLevel;
                    }
                }

                // If no uploads were done, or use an interval to check for log level updates
                systemLogLevel ??= await FetchUpdatedSystemLogLevelAsync();

                if (!string.IsNullOrEmpty(systemLogLevel))
                {
                    LogLevelUpdater.UpdateLocalLogLevelsIfDifferent(systemLogLevel);
                }
            }
        }
    }

    private async Task<string> FetchUpdatedSystemLogLevelAsync()
    {
        // Only a successful fetch sets lastLevelFetchUTC, so after a failed fetch the next pass
        // tries again at once.
        if (DateTimeOffset.UtcNow < lastLevelFetchUTC.AddSeconds(10))
        {
            return null;
        }

        try
        {
            var level = await loggingServiceApiClient.GetSystemLogLevelAsync().ConfigureAwait(false);
            lastLevelFetchUTC = DateTimeOffset.UtcNow;
            return level;
        }
        catch (Exception ex)
        {
            // If we fail to fetch, continue quitely.
            Log.Error(ex, "Fail to get latest system log level");
            return null;
        }
    }

    /// <summary>
    /// Tries at most seven times, waiting 1, 2, 4, 8, 16, 32 and 64 seconds after each failure. The
    /// next wait would be 128000 ms, which is over TwoMinutes, so the loop stops and returns null.
    /// A null from a successful call is returned at once without retrying.
    /// </summary>
    private async Task<string> UploadLogsExponentialRetryAsync(FileInfo file)
    {
        var waitTime = 1000;
        Exception error = null;
        while (waitTime <= TwoMinutes)
        {
            try
            {
                return await UploadLogFileDeleteFileAsync(file).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            Log.Warning("Attempt to upload log file {FileFullName} failed, retrying in {WaitTime}ms.", file.FullName, waitTime);
            // Thread.Sleep blocks the thread and keeps UploadLock held for the whole wait.
            Thread.Sleep(waitTime);
            waitTime *= 2;
        }
        Log.Error(error, "Log file {FileFullName} upload failed. Max retry count exceeded.", file.FullName);
        return null;
    }

    private async Task<string> UploadLogFileDeleteFileAsync(FileInfo file)
    {
        string level = null;
        if (file.Length > 0)
        {
            using (var fileStream = file.FullName.OpenAsyncRead())
            {
                level = await loggingServiceApiClient.UploadLogFileAsync(fileStream).ConfigureAwait(false);
            }
        }

        // Delete runs only after the upload returns normally; an exception leaves the file in
        // place for a later attempt.
        file.Delete();
        return level;
    }

    private static ArraySegment<FileInfo> DiscardPendingFilesIfMaxReached(FileInfo[] files)
    {
        // For example, 100,005 files give a discardCount of 5, so the five oldest are deleted and
        // 100,000 remain.
        var discardCount = files.Length - MaxPendingFileCount;
        if (discardCount <= 0)
        {
            return files;
        }

        // With inclusive: true, the first discardCount items go to toDiscard and the rest stay.
        var (toDiscard, remaining) = SpanExtensions.SplitAt<FileInfo>(files, discardCount, inclusive: true);
        Log.Warning("Number of pending log files is higher than limit={I}, discarding {DiscardCount} oldest files", MaxPendingFileCount, discardCount);
        foreach (var fileInfo in toDiscard)
        {
            try
            {
                fileInfo.Delete();
            }
            catch (Exception e)
            {
                // A file that cannot be deleted is still left out of this pass, but stays on disk
                // for the next one.
                Log.Warning("Failed to delete old log file {FileName}: {EMessage}", fileInfo.Name, e.Message);
            }
        }

        return remaining;
    }
}
