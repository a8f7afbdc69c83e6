using System;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Model.Configuration;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    /// <see cref="ISurfPayloadHelperService" />
    internal sealed class SurfPayloadHelperService : ISurfPayloadHelperService
    {
        private readonly ISurfPayloadService _surfPayloadService;

        public SurfPayloadHelperService(ISurfPayloadService surfPayloadService)
        {
            _surfPayloadService = surfPayloadService ?? throw new ArgumentNullException(nameof(surfPayloadService));
        }

        public bool IsLoginEnabled()
        {
            // No payload or no login settings means sign-in is off.
            return _surfPayloadService.GetPayloadConfig()?.CvPayloadList?.LoginSettings?.Enabled ?? false;
        }

        public bool IsInactivityTimeoutEnabled()
        {
            return GetInactivityTimeout() > 0;
        }

        /// <summary>
        /// The payload gives seconds.
        /// </summary>
        public int GetInactivityTimeout()
        {
            // Returns milliseconds: 300 seconds gives 300000. Missing, zero or negative gives 0,
            // which IsInactivityTimeoutEnabled reads as off.
            var seconds = _surfPayloadService.GetPayloadConfig()?.CvPayloadList?.CvPayload?.ApplicationSettings?.InactivityTimeout ?? 0;
            return seconds > 0 ? seconds * 1000 : 0;
        }

        /// <summary>
        /// Never null: no script settings give an empty map.
        /// </summary>
        public ScriptSettings GetScriptSettingsModel()
        {
            return _surfPayloadService.GetPayloadConfig()?.CvPayloadList?.ScriptSettings ?? new ScriptSettings();
        }
    }
}
