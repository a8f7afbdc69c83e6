using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Logging;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Script
{
    /// <summary>
    /// Keeps the content of each script that loaded, in the order the loads finished, so it can
    /// be injected inline into the page; failures and cancellations are logged.
    /// </summary>
    internal sealed class InlineScriptCallback : IScriptLoadingCallback
    {
        private const string ClassName = nameof(InlineScriptCallback);
        private readonly ConcurrentQueue<string> _scripts = new ConcurrentQueue<string>();
        private readonly ITraceLogger _logger;

        public InlineScriptCallback(ITraceLogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public IReadOnlyCollection<string> Scripts => _scripts;

        public void OnSuccess(string content)
        {
            _scripts.Enqueue(content);
        }

        public void OnFailed()
        {
            _logger.Error($"{ClassName} A script could not be loaded.");
        }

        public void OnCancelled()
        {
            _logger.Debug($"{ClassName} Script loading was cancelled.");
        }
    }
}
