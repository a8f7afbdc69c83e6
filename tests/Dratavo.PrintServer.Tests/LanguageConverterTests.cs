using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Dratavo.PrintServer.Common.Definitions;
using Dratavo.PrintServer.Common.LanguageConverter;
using Xunit;

namespace Dratavo.PrintServer.Tests
{
    public class LanguageConverterTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own folder. Dispose deletes
        /// it recursively.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "lc-" + Guid.NewGuid().ToString("N"));
        private readonly string _pluginDir;

        public LanguageConverterTests()
        {
            _pluginDir = Path.Combine(_root, "LanguageConverters");
            Directory.CreateDirectory(_pluginDir);
            // The plugin path comes from the build's "PluginDll" assembly metadata. Single throws
            // if that entry is absent or repeated.
            var built = typeof(LanguageConverterTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .Single(a => a.Key == "PluginDll").Value;
            // The DLL is copied into the folder that the service scans in InitAsync.
            File.Copy(built, Path.Combine(_pluginDir, Path.GetFileName(built)));
        }

        public void Dispose() => Directory.Delete(_root, true);

        private async Task<LanguageConverterService> StartServiceAsync()
        {
            var service = new LanguageConverterService(new LanguageConverterConfig { Path = _pluginDir });
            await service.InitAsync();
            return service;
        }

        [Fact]
        public async Task Plugin_from_folder_converts_html_template_to_txt()
        {
            using var service = await StartServiceAsync();

            // Language names match regardless of case: "HTML" finds the converter registered for
            // html.
            Assert.True(service.TryGetFirstConverter("HTML", "txt", out var converter));
            var label = new PrintLabel { Name = "l", Sha256Hash = "h", TemplateLanguage = "html", TemplateContent = "<b>Hi</b>" };
            var printers = new PrintersInfo { PrinterLanguage = "txt", Devices = new HashSet<PrinterDevice>() };

            var result = await converter.ExecuteAsync(label, printers);

            // The txt converter returns the template content unchanged.
            Assert.Equal(new LangugeConvertStringResult("<b>Hi</b>"), result);
        }

        [Fact]
        public async Task Unknown_or_same_language_pair_finds_no_converter()
        {
            using var service = await StartServiceAsync();

            Assert.False(service.TryGetFirstConverter("html", "zpl", out var converter));
            Assert.Null(converter);
            // A pair with the same language on both sides finds no converter.
            Assert.False(service.TryGetFirstConverter("html", "html", out _));
        }

        [Fact]
        public async Task Missing_plugin_folder_leaves_service_without_converters()
        {
            // A plugin folder that does not exist makes InitAsync complete without error, leaving
            // no converters.
            using var service = new LanguageConverterService(new LanguageConverterConfig { Path = Path.Combine(_root, "none") });
            await service.InitAsync();

            Assert.False(service.TryGetFirstConverter("html", "txt", out _));
        }
    }
}
