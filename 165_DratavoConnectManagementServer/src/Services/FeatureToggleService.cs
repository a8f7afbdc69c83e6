/*
 * Reads and writes on/off feature switches: stored toggles come from the FeatureToggles table,
 * while the Telemetry toggle comes from telemetry settings and is never written.
 * TestFeatureEnabled answers from a per-instance cache keyed by toggle and falls back to
 * GetFeatureToggles when an entry is missing or too old. SetFeatureToggle saves to the database
 * and then refreshes the same cache entry. The caller passes the database context on every call;
 * only the cache lives across calls.
 */
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Options;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.ManagementServer.Services
{
    public class FeatureToggleService : IFeatureToggleService
    {
        public FeatureToggleService(IOptions<TelemetrySettings> telemetrySettings)
        {
            _telemetrySettings = telemetrySettings;
            // Holds, for each toggle, the last known state and the UTC time it was stored; both
            // reads and writes refresh it.
            _cache = new Dictionary<FeatureToggleEnum, (bool State, System.DateTimeOffset WriteTime)>();
        }

        public List<FeatureToggleView> GetFeatureToggles(ApplicationDbContext context)
        {
            var result = context.FeatureToggles
                .Select(x => new FeatureToggleView { ToggleName = x.ToggleName, IsEnabled = x.IsEnabled })
                .ToList();

            // Telemetry is appended after the table rows, so TestFeatureEnabled finds it by name
            // like any stored toggle.
            var telemetry = _telemetrySettings.Value.TelemetryEnabled;
            result.Add(new FeatureToggleView { ToggleName = FeatureToggleEnum.Telemetry.ToString(), IsEnabled = telemetry });

            return result;
        }

        public bool TestFeatureEnabled(ApplicationDbContext context, FeatureToggleEnum featureToggleName, int acceptableAgeMs = 500)
        {
            // A zero or negative acceptableAgeMs skips the cache and always rereads. Example with
            // the default 500: an entry written 300 ms ago is returned as is, while one written
            // 600 ms ago fails the check and is reloaded.
            if (acceptableAgeMs > 0 && _cache.TryGetValue(featureToggleName, out var cacheValue))
            {
                if (cacheValue.WriteTime >= System.DateTimeOffset.UtcNow.Subtract(new System.TimeSpan(0, 0, 0, 0, acceptableAgeMs)))
                {
                    return cacheValue.State;
                }
            }

            // Names are matched against the enum's ToString text. A toggle with no row counts as
            // disabled, and the first match wins if several rows share a name.
            var featureToggle = GetFeatureToggles(context)
                .Where(x => x.ToggleName == featureToggleName.ToString())
                .FirstOrDefault();
            bool result = featureToggle != null && featureToggle.IsEnabled;

            _cache[featureToggleName] = (result, System.DateTimeOffset.UtcNow);
            return result;
        }

        public void SetFeatureToggle(ApplicationDbContext context, FeatureToggleEnum featureToggleName, bool flag)
        {
            if (featureToggleName == FeatureToggleEnum.Telemetry)
            {
                // ignore it;
                return;
            }

            var featureToggle = context.FeatureToggles
                .Where(x => x.ToggleName == featureToggleName.ToString())
                .FirstOrDefault();
            
            if (featureToggle != null)
            {
                featureToggle.IsEnabled = flag;
            }
            else
            {
                var newFeatureToggle = new FeatureToggle
                {
                    ToggleName = featureToggleName.ToString(),
                    IsEnabled = flag
                };
                context.FeatureToggles.Add(newFeatureToggle);
            }

            context.SaveChanges();

            // The cache is updated only after SaveChanges returns, so a save that throws leaves
            // the earlier cached state in place.
            _cache[featureToggleName] = (flag, System.DateTimeOffset.UtcNow);
        }

        private IOptions<TelemetrySettings> _telemetrySettings;
        private Dictionary<FeatureToggleEnum, (bool State, System.DateTimeOffset WriteTime)> _cache;
    }
}
