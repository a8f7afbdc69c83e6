using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Dratavo.IoT.ManagementServer;

namespace Dratavo.IoT.ManagementServer.Utilities
{
    /// <summary>
    /// Helper class for device type version matching and comparison.
    /// Provides methods to determine if a device type should be updated based on version differences.
    /// </summary>
    public static class DeviceVersionHelper
    {
        /// <summary>
        /// Reads the configured regex timeout once and falls back to 500 ms when the value is out
        /// of range or reading it throws, so the static initializer below cannot fail.
        /// </summary>
        private static TimeSpan GetRegexTimeoutSafe()
        {
            try
            {
                var configured = MSParameterInfo.RegexMatchTimeoutInMs;
                // Validate the configured value before passing to TimeSpan.FromMilliseconds
                if (configured <= 0 || configured > int.MaxValue)
                {
                    return TimeSpan.FromMilliseconds(500);
                }
                return TimeSpan.FromMilliseconds(configured);
            }
            catch
            {
                return TimeSpan.FromMilliseconds(500); // safe default
            }
        }

        private static readonly TimeSpan ApiTypeRegexTimeout = GetRegexTimeoutSafe();

        /// <summary>
        /// Regex pattern for parsing ApiType strings with OEM, model, and version components.
        /// Pattern: OEM@@Model@@Version (e.g., "OEM@@Model@@1.23")
        /// </summary>
        private static readonly Regex ApiTypeRegex = new(
            @"^(?<oem>.+)@@(?<model>.+)@@(?<version>\d+(?:\.\d+)?)",
            RegexOptions.Compiled | RegexOptions.CultureInvariant,
            ApiTypeRegexTimeout);

        /// <summary>
        /// Determines if the deviceType's version should be updated based on whether the new device's
        /// ApiType list contains a higher version of the same OEM and Model.
        /// </summary>
        /// <param name="existingApiTypes">List of existing ApiType strings from deviceType</param>
        /// <param name="newDeviceApiTypes">List of ApiType strings from the new device request</param>
        /// <returns>True if deviceType should be updated with a higher version, false otherwise</returns>
        public static bool ShouldUpdateDeviceTypeId(
            IReadOnlyList<string> existingApiTypes,
            IReadOnlyList<string> newDeviceApiTypes)
        {
            // Null lists never trigger an update.
            if (existingApiTypes == null || newDeviceApiTypes == null)
            {
                return false;
            }

            // New request must have at least as many ApiTypes as existing device type.
            // If the new request has fewer, it doesn't provide an update (it's a subset or incomplete).
            // If the new request has more, we allow the update (it has the complete set).
            
            if (existingApiTypes.Count > newDeviceApiTypes.Count)
            {
                return false;
            }
            // Allow update if new has more entries
            if (existingApiTypes.Count < newDeviceApiTypes.Count)
            {
                return true;
            }
            // existingApiTypes.Count == newDeviceApiTypes.Count.
            // Update is only allowed if the sets are NOT identical.
            var newApiTypesSet = new HashSet<string>(newDeviceApiTypes);
            bool existingSubsetOfNew = true;
            foreach (var apiType in existingApiTypes)
            {
                if (!newApiTypesSet.Contains(apiType))
                {
                    existingSubsetOfNew = false;
                    break;
                }
            }
            // If existing is subset of new, they are identical; do not update
            if (existingSubsetOfNew)
            {
                return false;
            }

            // Otherwise an update needs some entry with the same OEM and model, compared
            // case-sensitively, and a strictly higher version. Entries that do not parse are
            // skipped.
            foreach (string existingApiType in existingApiTypes)
            {
                var existingMatch = ApiTypeRegex.Match(existingApiType);
                
                if (!existingMatch.Success)
                {
                    continue;
                }

                string existingOem = existingMatch.Groups["oem"].Value;
                string existingModel = existingMatch.Groups["model"].Value;
                string existingVersion = existingMatch.Groups["version"].Value;

                foreach (var newApiType in newDeviceApiTypes)
                {
                    var newMatch = ApiTypeRegex.Match(newApiType);
                    
                    if (!newMatch.Success)
                    {
                        continue;
                    }

                    string newOem = newMatch.Groups["oem"].Value;
                    string newModel = newMatch.Groups["model"].Value;
                    string newVersion = newMatch.Groups["version"].Value;

                    if (StringComparer.Ordinal.Equals(newOem, existingOem) &&
                        StringComparer.Ordinal.Equals(newModel, existingModel) &&
                        IsNewVersionHigher(newVersion, existingVersion))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Compares two version strings and determines if the new version is higher.
        /// Safely handles invalid version strings by returning false.
        /// </summary>
        /// <param name="vNew">New version string to compare</param>
        /// <param name="vOld">Old version string to compare against</param>
        /// <returns>True if vNew is parseable and higher than vOld, false otherwise</returns>
        private static bool IsNewVersionHigher(string vNew, string vOld)
        {
            // Versions are compared as decimal numbers, so 1.5 is higher than 1.23 but 1.10 equals
            // 1.1.
            if (double.TryParse(vNew, NumberStyles.Float, CultureInfo.InvariantCulture, out double vNewNum) &&
                double.TryParse(vOld, NumberStyles.Float, CultureInfo.InvariantCulture, out double vOldNum))
            {
                return vNewNum > vOldNum;
            }

            return false;
        }
    }
}
