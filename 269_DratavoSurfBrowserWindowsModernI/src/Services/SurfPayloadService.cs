using System;
using Newtonsoft.Json;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Converters;
using Dratavo.SurfBrowser.WindowsModern.Logging;
using Dratavo.SurfBrowser.WindowsModern.Model.Configuration;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    /// <see cref="ISurfPayloadService" />
    internal sealed class SurfPayloadService : ISurfPayloadService
    {
        private const string ClassName = nameof(SurfPayloadService);
        private readonly ITraceLogger _logger;
        /// <summary>
        /// Volatile so other threads read the newest reference. Null until the first successful
        /// SetPayloadConfig, so callers must expect null.
        /// </summary>
        private volatile SurfConfiguration _configuration;

        public SurfPayloadService(ITraceLogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public event EventHandler PayloadConfigurationChanged;

        public SurfConfiguration GetPayloadConfig()
        {
            return _configuration;
        }

        /// <summary>
        /// The payload is read with the lenient converters of CustomContractResolver (numbers and
        /// booleans may come as strings). Malformed JSON throws and keeps the previous payload.
        /// </summary>
        public void SetPayloadConfig(string payload)
        {
            if (string.IsNullOrWhiteSpace(payload))
            {
                throw new ArgumentException(nameof(payload));
            }

            var configuration = JsonConvert.DeserializeObject<SurfConfiguration>(payload, new JsonSerializerSettings
            {
                ContractResolver = new CustomContractResolver()
            });
            // A payload of JSON null deserializes to null and is rejected, keeping the previous
            // configuration.
            _configuration = configuration ?? throw new ArgumentException("The payload is empty.", nameof(payload));
            _logger.Info($"{ClassName} Payload configuration received.");
            // Raised after the new reference is stored, so handlers reading GetPayloadConfig see
            // the new payload; they run on the caller's thread.
            PayloadConfigurationChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
