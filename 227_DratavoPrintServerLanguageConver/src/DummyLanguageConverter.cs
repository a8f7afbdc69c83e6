/*
 * Wraps the label's template content in a string result without converting it, while declaring
 * html as its source and txt and md as targets. Initialization always reports success and disposal
 * only logs, so no state is kept between calls.
 */
using Serilog;
using Dratavo.Connect.Common.Logging;
using Dratavo.PrintServer.Common.Definitions;
using Dratavo.PrintServer.Common.LanguageConverter;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.PrintServer.LanguageConverter
{
    public class DummyLanguageConverter : ILanguageConverter, IDisposable
    {
        private static readonly ILogger Log = new LazyLogger(typeof(DummyLanguageConverter));

        public string Name => "Dummy";
        public string Version => "1.0";
        public string SrcLanguage => "html";
        /// <summary>
        /// A new set is built on every read, so changes a caller makes to it never reach later
        /// reads.
        /// </summary>
        public HashSet<string> TargetLanguages => new HashSet<string> { "txt", "md" };

        public async Task<bool> InitializeAsync()
        {
            Log.Debug($"{nameof(DummyLanguageConverter)} is initialized");
            return true;
        }

        public async Task<LanguageConvertResult> ExecuteAsync(IPrintLabel label, IPrintersInfo printersInfo)
        {
            Log.Debug($"Language converter is completed");
            // The printers info is not used.
            return new LangugeConvertStringResult(label.TemplateContent);
        }

        public void Dispose()
        {
            Log.Debug($"{nameof(DummyLanguageConverter)} is disposed");
        }
    }
}
