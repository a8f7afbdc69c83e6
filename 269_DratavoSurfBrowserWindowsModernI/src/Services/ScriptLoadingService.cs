/*
 * Runs one background task per script file and lets callers poll whether the current batch has
 * finished. GetScriptFiles maps a URL to file paths through the payload script map.
 * LoadURLScriptFromFilesAsync then cancels any earlier batch, creates a fresh cancellation source
 * and starts a ScriptLoadingTask for each path. VerifyStatusAndNotify reports completion and, once
 * every task is done, resets the lists and the cancellation source for the next batch. All of this
 * shared state is guarded by one lock; CancelAll and Dispose signal the shared token, and Dispose
 * also releases the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;
using Dratavo.SurfBrowser.WindowsModern.Logging;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    /// <summary>
    /// The ScriptLoadingService loads the URL-specific script files in the background
    /// and keeps track of the running loading tasks.
    /// </summary>
    /// <seealso cref="IScriptLoadingService" />
    public class ScriptLoadingService : IScriptLoadingService, IDisposable
    {
        #region Constants

        /// <summary>
        /// Prefix that marks this class's entries in the trace log.
        /// </summary>
        private const string _source = "ScriptLoadingService";

        #endregion Constants

        #region Private Members

        private readonly INavigationHelperService _navigationHelperService;
        private readonly ITraceLogger _traceLogger;
        private readonly ISurfPayloadHelperService _surfPayloadHelperService;

        /// <summary>
        /// Guards both task lists and every replacement of _cts, so a poll never sees a half-reset
        /// batch.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Filled in step with _activeLoadingTasks, one entry each per file, under the same lock.
        /// </summary>
        private readonly List<ScriptLoadingTask> _loadingTasks = new List<ScriptLoadingTask>();
        private readonly List<Task> _activeLoadingTasks = new List<Task>();

        /// <summary>
        /// One source per batch, and every task in the batch shares its token. It is replaced on
        /// each new load and after a batch completes, and it is null after disposal.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();

        private bool _isDisposed;

        #endregion Private Members

        #region Constructor/Destructor

        public ScriptLoadingService(ITraceLogger traceLogger, INavigationHelperService navigationHelperService, ISurfPayloadHelperService surfPayloadHelperService)
        {
            _traceLogger = traceLogger ?? throw new ArgumentNullException(nameof(traceLogger));
            _navigationHelperService = navigationHelperService ?? throw new ArgumentNullException(nameof(navigationHelperService));
            _surfPayloadHelperService = surfPayloadHelperService ?? throw new ArgumentNullException(nameof(surfPayloadHelperService));
        }

        #endregion Constructor/Destructor

        #region Public Methods

        /// <summary>
        /// Asynchronously loads URL-specific scripts from files.
        /// Uses per-file read + callback on completion.
        /// </summary>
        /// <param name="filePaths">Collection of file paths to load.</param>
        /// <param name="callback">Callback to execute after successful load.</param>
        public async Task LoadURLScriptFromFilesAsync(
            IEnumerable<string> filePaths,
            IScriptLoadingCallback callback)
        {
            if (filePaths == null)
            {
                throw new ArgumentNullException(nameof(filePaths));
            }

            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback));
            }

            // The earlier batch is signalled and then dropped from tracking, so
            // VerifyStatusAndNotify only ever reports on the batch started by this call.
            lock (_lock)
            {
                CancelInternal();

                _cts = new CancellationTokenSource();

                _loadingTasks.Clear();
                _activeLoadingTasks.Clear();
            }

            // ToList enumerates the caller's sequence exactly once before any task starts.
            foreach (var filePath in filePaths.ToList())
            {
                var loadingTask =
                    new ScriptLoadingTask(
                        filePath,
                        callback,
                        _cts.Token);

                // The token is passed to Task.Run as well, so a task scheduled after cancellation
                // ends up cancelled without running.
                var runningTask =
                    Task.Run(
                        loadingTask.RunAsync,
                        _cts.Token);

                lock (_lock)
                {
                    _loadingTasks.Add(loadingTask);
                    _activeLoadingTasks.Add(runningTask);
                }
            }

            // The method completes once every task is scheduled, not when loading ends; callers
            // learn about completion by polling VerifyStatusAndNotify.
            await Task.CompletedTask;
        }

        /// <summary>
        /// Example: with three tasks of which two are done, this returns false and keeps all state;
        /// once the third finishes, the next call returns true and resets the lists and the
        /// cancellation source.
        /// </summary>
        public bool VerifyStatusAndNotify()
        {
            lock (_lock)
            {
                // No tracked tasks counts as finished, so this is also true before any load has
                // started.
                if (_activeLoadingTasks.Count == 0)
                {
                    return true;
                }

                // IsCompleted is also true for faulted or cancelled tasks, so a failed file load
                // still counts as done.
                var isCompleted =
                    _activeLoadingTasks.All(t => t.IsCompleted);

                if (isCompleted)
                {
                    _loadingTasks.Clear();
                    _activeLoadingTasks.Clear();

                    // The finished batch's source is released before a fresh one is made for the
                    // next load.
                    DisposeCancellationTokenSourceInternal();

                    _cts = new CancellationTokenSource();
                }

                return isCompleted;
            }
        }

        /// <summary>
        /// Cancels all scripts loading operation if they are in progress but not completed. It helps in cancelling all script loading operation if the app is closed suddenly.
        /// </summary>
        public void CancelAll()
        {
            lock (_lock)
            {
                CancelInternal();
            }
        }

        /// <summary>
        /// Cancels any running loading and releases the cancellation token source.
        /// </summary>
        public void Dispose()
        {
            // A second call returns at once.
            if (_isDisposed)
            {
                return;
            }

            lock (_lock)
            {
                CancelInternal();

                DisposeCancellationTokenSourceInternal();

                _isDisposed = true;
            }
        }

        /// <summary>
        /// Gets the script files.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>The script file.Here the script fies contains support files as well.</returns>
        public List<string> GetScriptFiles(string url)
        {
            // Every map entry whose key matches the URL adds all of its files, so a URL matching
            // two keys gets both lists, concatenated in map order. A null map gives an empty list.
            var filePath = new List<string>();
            var scriptMap = _surfPayloadHelperService.GetScriptSettingsModel().ScriptMap;
            if (scriptMap != null)
            {
                foreach (var urlPath in scriptMap)
                {
                    // The key is lowercased and wrapped in a one-element set, because that is the
                    // shape IsUrlInTheList takes.
                    var key = urlPath.Key.ToLower();
                    var urlSet = new HashSet<string>();
                    urlSet.Add(key);
                    if (_navigationHelperService.IsUrlInTheList(urlSet, url))
                    {
                        filePath.AddRange(urlPath.Value);
                    }
                }
            }

            return filePath;
        }

        #endregion Public Methods

        #region Private Methods

        private void CancelInternal()
        {
            // A null source (after disposal) or one that is already cancelled is skipped, so
            // repeated calls do nothing more.
            if (_cts != null &&
                !_cts.IsCancellationRequested)
            {
                try
                {
                    _cts.Cancel();
                }
                catch (Exception ex)
                {
                    // The error is logged and not rethrown, so callers such as Dispose carry on
                    // with their remaining steps.
                    _traceLogger.Error($"{_source}: Exception - {ex}");
                }
            }
        }

        private void DisposeCancellationTokenSourceInternal()
        {
            if (_cts == null)
            {
                return;
            }

            try
            {
                _cts.Dispose();
                // The field is cleared only after Dispose succeeds, and CancelInternal checks for
                // that null.
                _cts = null;
            }
            catch (Exception ex)
            {
                _traceLogger.Error($"{_source}: Failed to dispose CancellationTokenSource - {ex}");
            }
        }

        #endregion Private Methods
    }
}
