using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models;
using Dratavo.SurfBrowser.WindowsModern.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities.DownloadManager
{
    /// <summary>
    /// Downloads the files the web view hands over, at most MaxOngoingDownloads at a time, with
    /// pause (cancel, keep the bytes), resume (HTTP range from the bytes on disk), retry and cancel.
    /// A download stays in CurrentDownloadsResources until it completes or is cancelled.
    /// </summary>
    internal sealed class DownloadManager : IDownloadManager
    {
        private const string ClassName = nameof(DownloadManager);
        private const int MaxOngoingDownloads = 3;
        private const int BufferSize = 81920;
        private readonly object sync = new object();
        private readonly Queue<string> waitingDownloads = new Queue<string>();
        /// <summary>
        /// No timeout, since a large download can run for a long time; only the cancellation tokens
        /// stop a request.
        /// </summary>
        private readonly HttpClient httpClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private readonly ITraceLogger traceLogger;
        private int ongoingDownloadCount;

        public DownloadManager(ITraceLogger traceLogger)
        {
            this.traceLogger = traceLogger ?? throw new ArgumentNullException(nameof(traceLogger));
        }

        public EventHandler<DownloadProgressChangeArgs> DownloadProgressChanged { get; set; }

        public EventHandler<DownloadStateChangeEventArgs> OnDownloadStateChanged { get; set; }

        /// <summary>
        /// Keyed by file location, so adding a location already present replaces its entry.
        /// </summary>
        public Dictionary<string, DownloadResource> CurrentDownloadsResources { get; set; } = new Dictionary<string, DownloadResource>();

        public void Add(string url, string location, int id, ulong? totalBytes = null)
        {
            lock (sync)
            {
                // An unknown size, null or 0, marks the download as chunked until a Content-Length
                // arrives.
                var totalFileSize = (long)(totalBytes ?? 0);
                CurrentDownloadsResources[location] = new DownloadResource
                {
                    Id = id,
                    Url = url,
                    TotalFileSize = totalFileSize,
                    IsDownloadChunked = totalFileSize == 0,
                };

                // At most three run at once. The rest wait in order and start as running ones
                // finish.
                if (ongoingDownloadCount < MaxOngoingDownloads)
                {
                    Start(location, 0);
                }
                else
                {
                    waitingDownloads.Enqueue(location);
                }
            }
        }

        public void Pause(string location)
        {
            lock (sync)
            {
                if (CurrentDownloadsResources.TryGetValue(location, out var resource))
                {
                    // The entry and the partial file stay. DownloadAsync treats the cancellation
                    // as a pause, so ResumeAsync can go on from the file's length.
                    resource.CancellationTokenSource?.Cancel();
                }
            }
        }

        public void StartRemainingDownloads()
        {
            lock (sync)
            {
                while (ongoingDownloadCount < MaxOngoingDownloads && waitingDownloads.Count > 0)
                {
                    var location = waitingDownloads.Dequeue();
                    // A download cancelled while waiting is gone from the dictionary and is
                    // skipped.
                    if (CurrentDownloadsResources.ContainsKey(location))
                    {
                        Start(location, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Goes on from the bytes already on disk.
        /// </summary>
        public void ResumeAsync(string url, string location)
        {
            lock (sync)
            {
                if (CurrentDownloadsResources.TryGetValue(location, out var resource))
                {
                    resource.Url = url ?? resource.Url;
                    // Starts from the length on disk, so bytes written before a pause are not
                    // fetched again; a missing file starts from 0.
                    Start(location, File.Exists(location) ? new FileInfo(location).Length : 0);
                }
            }
        }

        public void Cancel(string location)
        {
            lock (sync)
            {
                if (CurrentDownloadsResources.TryGetValue(location, out var resource))
                {
                    resource.CancellationTokenSource?.Cancel();
                    CurrentDownloadsResources.Remove(location);
                }
            }

            // Deleted outside the lock; a failure is only logged.
            DeletePartialFile(location);
        }

        public void DisposeResource()
        {
            // Cancels first, so running requests end by cancellation before the client is
            // disposed.
            CancelAll();
            httpClient.Dispose();
        }

        public void CancelAll()
        {
            lock (sync)
            {
                foreach (var resource in CurrentDownloadsResources.Values)
                {
                    resource.CancellationTokenSource?.Cancel();
                }

                CurrentDownloadsResources.Clear();
                waitingDownloads.Clear();
            }
        }

        public void RetryAsync(string url, string location, int id, long currentFileSize, long totalFileSize)
        {
            lock (sync)
            {
                // Replaces any entry for the location. The given currentFileSize is the offset,
                // whatever the file on disk holds.
                CurrentDownloadsResources[location] = new DownloadResource
                {
                    Id = id,
                    Url = url,
                    CurrentFileSize = currentFileSize,
                    TotalFileSize = totalFileSize,
                    IsDownloadChunked = totalFileSize == 0,
                };
                Start(location, currentFileSize);
            }
        }

        public void ResetOngoingDownloadCount()
        {
            lock (sync)
            {
                // Downloads still running decrement the count later; the Math.Max in DownloadAsync
                // keeps it from dropping below zero.
                ongoingDownloadCount = 0;
            }
        }

        private void Start(string location, long offset)
        {
            // Callers hold sync. The location must be in the dictionary, or the indexer throws
            // KeyNotFoundException.
            var resource = CurrentDownloadsResources[location];
            // A new token source for each start, so a pause cancels only this run.
            resource.CancellationTokenSource = new CancellationTokenSource();
            ongoingDownloadCount++;
            // Not awaited: DownloadAsync catches its own failures and always gives back its slot.
            _ = Task.Run(() => DownloadAsync(location, resource, offset, resource.CancellationTokenSource.Token));
        }

        private async Task DownloadAsync(string location, DownloadResource resource, long offset, CancellationToken cancellationToken)
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, resource.Url);
                if (offset > 0)
                {
                    // Asks for the bytes from offset to the end of the file.
                    request.Headers.Range = new RangeHeaderValue(offset, null);
                }

                using var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();

                // A server that ignores the range sends the whole file again.
                var append = offset > 0 && response.StatusCode == HttpStatusCode.PartialContent;
                // Example: a resume at 1000 that gets 206 counts on from 1000. A 200 counts from 0
                // and overwrites the file.
                resource.CurrentFileSize = append ? offset : 0;
                var contentLength = response.Content.Headers.ContentLength;
                if (contentLength > 0)
                {
                    // Content-Length covers only the bytes sent, so the offset is added: 1000 on
                    // disk plus 4000 sent gives 5000.
                    resource.TotalFileSize = resource.CurrentFileSize + contentLength.Value;
                    resource.IsDownloadChunked = false;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(location)));
                // FileShare.Read lets other readers open the file while it is written.
                using (var file = new FileStream(location, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read))
                using (var body = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false))
                {
                    var buffer = new byte[BufferSize];
                    int read;
                    while ((read = await body.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
                    {
                        await file.WriteAsync(buffer, 0, read, cancellationToken).ConfigureAwait(false);
                        resource.CurrentFileSize += read;
                        // Raised after every buffer of at most 81920 bytes.
                        RaiseProgress(location, resource);
                    }
                }

                // With no Content-Length, the total is known only at the end.
                if (resource.IsDownloadChunked)
                {
                    resource.TotalFileSize = resource.CurrentFileSize;
                }

                RaiseProgress(location, resource);
                RaiseState(location, resource, DownloadStatus.Completed, DownloadStatus.None);
                // Removed only after success, so an interrupted download keeps its entry for a
                // retry or resume.
                lock (sync)
                {
                    CurrentDownloadsResources.Remove(location);
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // Paused or cancelled by the user: the bytes on disk stay for a resume.
            }
            catch (IOException ex) when (IsDiskFull(ex))
            {
                // Disk full is reported apart, so the user sees insufficient space rather than a
                // network error.
                traceLogger.Error($"{ClassName} {location}: {ex.Message}");
                RaiseState(location, resource, DownloadStatus.Interrupted, DownloadStatus.InsufficientSpace);
            }
            catch (Exception ex)
            {
                // Any other failure, including a cancellation this token did not request, is
                // reported as a network failure.
                traceLogger.Error($"{ClassName} {location}: {ex.Message}");
                RaiseState(location, resource, DownloadStatus.Interrupted, DownloadStatus.NetworkFailed);
            }
            finally
            {
                lock (sync)
                {
                    // Math.Max keeps the count at zero or above, even after
                    // ResetOngoingDownloadCount.
                    ongoingDownloadCount = Math.Max(0, ongoingDownloadCount - 1);
                }

                // Called outside the lock, since StartRemainingDownloads takes it itself.
                StartRemainingDownloads();
            }
        }

        private void RaiseProgress(string location, DownloadResource resource)
        {
            // Raised on a thread-pool thread, so handlers that touch the UI must marshal to it.
            DownloadProgressChanged?.Invoke(this, new DownloadProgressChangeArgs
            {
                Id = resource.Id,
                DownloadLocation = location,
                CurrentFileSize = resource.CurrentFileSize,
                TotalFileSize = resource.TotalFileSize,
            });
        }

        private void RaiseState(string location, DownloadResource resource, DownloadStatus state, DownloadStatus reason)
        {
            OnDownloadStateChanged?.Invoke(this, new DownloadStateChangeEventArgs
            {
                Id = resource.Id,
                Location = location,
                DownloadState = state.ToString(),
                InterruptReason = reason.ToString(),
            });
        }

        private static bool IsDiskFull(IOException ex)
        {
            const int ErrorDiskFull = 0x70;
            const int ErrorHandleDiskFull = 0x27;
            // The low 16 bits of HResult hold the Win32 error code: 0x80070070 gives 0x70.
            var code = ex.HResult & 0xFFFF;
            return code == ErrorDiskFull || code == ErrorHandleDiskFull;
        }

        private void DeletePartialFile(string location)
        {
            try
            {
                if (File.Exists(location))
                {
                    File.Delete(location);
                }
            }
            catch (Exception ex)
            {
                traceLogger.Error($"{ClassName} {location} could not be deleted: {ex.Message}");
            }
        }
    }
}
