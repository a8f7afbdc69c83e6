/*
 * Parses embedded build metadata made of name=value lines into a BuildInfo, then derives version
 * strings and version comparisons from it. Parse is the only place the properties are filled from
 * text. The other methods read VersionNumber, BuildNumber and GitBranch, so they depend on Parse
 * or a caller having set them first.
 */
using Dratavo.Connect.Common.Extensions;

namespace Dratavo.Connect.Installer.Common
{
    public class BuildInfo
    {
        public string BuildNumber { get; set; }
        public string GitBranch { get; set; }
        public string GitHash { get; set; }
        public string VersionNumber { get; set; }
        public string RawString { get; set; }

        public static BuildInfo Parse(string rawString)
        {
            var buildInfo = new BuildInfo
            {
                RawString = rawString
            };

            // Keys are lowercased before storing, so lookups below match regardless of case, e.g.
            // "BUILDNUMBER=57" is found as buildnumber. A key that repeats keeps its last value.
            // Lines without '=' are skipped.
            var splitParams = new Dictionary<string, string>();
            using var strReader = new StringReader(buildInfo.RawString);
            var line = strReader.ReadLine();
            while (line != null)
            {
                if (line.Contains('='))
                {
                    // Only the text between the first and second '=' becomes the value, and it is
                    // not trimmed.
                    var nameValue = line.Split('=');
                    var nameL = nameValue[0].ToLower();
                    var valueF = nameValue[1];
                    splitParams[nameL] = valueF;
                }

                line = strReader.ReadLine();
            }

            // Looked up by lowercased name so the result matches the keys stored above.
            buildInfo.BuildNumber = splitParams.GetOrDefault("BuildNumber".ToLower());
            buildInfo.GitBranch = splitParams.GetOrDefault("GitBranch".ToLower());
            buildInfo.GitHash = splitParams.GetOrDefault("GitHash".ToLower());
            buildInfo.VersionNumber = splitParams.GetOrDefault("VersionNumber".ToLower());
            return buildInfo;
        }

        public string GetProductVersionForLicensing()
        {
            return $"{VersionNumber}.{BuildNumber}";
        }
        public string GetGitHashInformation()
        {
            return GitHash;
        }
        /// <summary>
        /// Returns true if this version is strictly older than the given version
        /// </summary>
        /// <param name="majorVersion"></param>
        /// <param name="minorVersion"></param>
        /// <param name="patchVersion"></param>
        public bool IsVersionPriorTo(int majorVersion, int minorVersion, int patchVersion = 0)
        {
            // Compares major, then minor, then patch. For example, 2.3.1 against (2, 4) returns
            // true at the minor step, and against (2, 3) the default patch 0 gives 1 < 0, so
            // false.
            var (major, minor, patch) = GetSplitProductVersion();
            if (major < majorVersion)
                return true;
            if (major > majorVersion)
                return false;
            if (minor < minorVersion)
                return true;
            if (minor > minorVersion)
                return false;
            return patch < patchVersion;
        }

        public (int major, int minor, int patch) GetSplitProductVersion()
        {
            // Expects VersionNumber to have at least three dot-separated parts. A part that fails
            // to parse stays 0, so "2.x.1" gives (2, 0, 1).
            var splitVersion = VersionNumber.Split('.');
            int.TryParse(splitVersion[0], out var major);
            int.TryParse(splitVersion[1], out var minor);
            int.TryParse(splitVersion[2], out var patch);
            return (major, minor, patch);
        }

        public string GetProductVersionForDisplay()
        {
            if (string.IsNullOrWhiteSpace(VersionNumber) || (VersionNumber == "0.0.0"))
            {
                return $"{GitBranch}-{BuildNumber}";
            }
            return GetProductVersionForLicensing();
        }
    }
}
