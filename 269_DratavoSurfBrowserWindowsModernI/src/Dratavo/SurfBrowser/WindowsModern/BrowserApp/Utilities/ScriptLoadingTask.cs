/*
 * Reads a named script file from a fixed folder on a thread-pool thread and reports the outcome
 * through IScriptLoadingCallback instead of returning it or throwing. It calls OnSuccess with the
 * text, OnCancelled on cancellation and OnFailed otherwise.
 */
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    public class ScriptLoadingTask
    {
        private static readonly string ScriptFolder = @"C:\Program Files\DRATAVO\MobiControl\SurfScripts";
        private readonly string fileName;
        private readonly IScriptLoadingCallback callback;
        private readonly CancellationToken cancellationToken;

        public ScriptLoadingTask(string fileName, IScriptLoadingCallback callback, CancellationToken cancellationToken)
        {
            this.fileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
            this.callback = callback ?? throw new ArgumentNullException(nameof(callback));
            this.cancellationToken = cancellationToken;
        }

        public async Task RunAsync()
        {
            try
            {
                this.cancellationToken.ThrowIfCancellationRequested();

                // Path.Combine returns fileName unchanged when it is an absolute path, so only
                // relative names resolve under ScriptFolder; for example, "a.js" becomes
                // ScriptFolder\a.js.
                var filePath = Path.Combine(ScriptFolder, this.fileName);

                // A missing file is reported as a failure without raising an exception.
                if (!File.Exists(filePath))
                {
                    this.callback.OnFailed();
                    return;
                }

                var content = await ReadFileAsync(filePath, this.cancellationToken).ConfigureAwait(false);

                // Checked again after the read, so a cancellation that arrived during it yields
                // OnCancelled rather than delivering the content.
                this.cancellationToken.ThrowIfCancellationRequested();

                this.callback.OnSuccess(content);
            }
            catch (OperationCanceledException)
            {
                this.callback.OnCancelled();
            }
            catch (IOException)
            {
                this.callback.OnFailed();
            }
            catch (UnauthorizedAccessException)
            {
                this.callback.OnFailed();
            }
            catch (Exception)
            {
                // This also catches an exception thrown by OnSuccess itself, which then leads to
                // OnFailed being called as well.
                this.callback.OnFailed();
            }
        }

        private static async Task<string> ReadFileAsync(string filePath, CancellationToken cancellationToken)
        {
            // The token only stops the work from starting; once ReadAllText runs, it reads the
            // whole file regardless.
            return await Task.Run(() => File.ReadAllText(filePath), cancellationToken).ConfigureAwait(false);
        }
    }
}
