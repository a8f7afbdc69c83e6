/*
 * Translates physical file paths into paths under one root folder using registered folder
 * prefixes. AddFolderMapping stores each physical folder, ending in a separator, together with a
 * relative virtual folder. ResolvePath picks the most specific prefix that the input starts with,
 * then joins the root, the virtual folder and the remaining tail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Serilog;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Logging;
namespace Dratavo.IoT.Common.HostAccess
{
    public class FileContainer
    {
        private static readonly ILogger Log = new LazyLogger(typeof(FileContainer));

        /// <summary>
        /// Keys compare case-insensitively, so adding a folder again in another casing replaces its
        /// mapping.
        /// </summary>
        private readonly SortedDictionary<string, string> sortedPathMappings;
        private readonly string rootPath;

        public FileContainer(string rootPath)
        {
            this.rootPath = rootPath;
            sortedPathMappings = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Log.Debug("Set root path to {Path}", rootPath);
        }

        public virtual void AddFolderMapping(string physicalPath, string virtualPath)
        {
            if (string.IsNullOrEmpty(physicalPath))
            {
                throw new ArgumentException("Physical path cannot be null or empty", nameof(physicalPath));
            }

            if (string.IsNullOrEmpty(virtualPath))
            {
                throw new ArgumentException("Virtual path cannot be null or empty", nameof(virtualPath));
            }

            var sourcePath = physicalPath;
            // The trailing separator keeps "C:\data" from matching "C:\database\x". As a result,
            // the bare folder path without a separator never resolves.
            if (!sourcePath.EndsWith(Path.DirectorySeparatorChar) && !sourcePath.EndsWith(Path.AltDirectorySeparatorChar))
            {
                sourcePath = $"{sourcePath}{(sourcePath.Contains(Path.AltDirectorySeparatorChar) && !sourcePath.Contains(Path.DirectorySeparatorChar) ? Path.AltDirectorySeparatorChar : Path.DirectorySeparatorChar)}";
            }

            // Leading slashes are removed because Path.Combine drops everything before a rooted
            // segment, which would discard rootPath.
            var targetPath = virtualPath.TrimStart('/', '\\');
            sortedPathMappings[sourcePath] = targetPath;
            Log.Debug("Added mapping {PhysicalPath} -> {Path}", sourcePath, targetPath);
        }

        public virtual string ResolvePath(string physicalPath)
        {
            if (string.IsNullOrEmpty(physicalPath))
            {
                throw new ArgumentException("Physical path cannot be null or empty", nameof(physicalPath));
            }

            if (!TryFindVirtualPath(physicalPath, out var mapping))
            {
                // When nothing matches, the result is null rather than the input path.
                Log.Warning("Resolved {PhysicalPath} -> null", physicalPath);
                return null;
            }

            var mappedPath = physicalPath.TrimPrefix(mapping.Key);
            var fullPath = Path.Combine(rootPath, mapping.Value, mappedPath);

            Log.Debug("Resolved {PhysicalPath} -> {Path}", physicalPath, fullPath);
            return fullPath;
        }

        private bool TryFindVirtualPath(string physicalPath, out KeyValuePair<string, string> result)
        {
            // Walking the keys in reverse sorted order tries longer prefixes first.
            // "C:\data\logs\" sorts after "C:\data\", so "C:\data\logs\a.txt" maps through the
            // logs entry.
            foreach (var mapping in sortedPathMappings.Reverse())
            {
                if (physicalPath.StartsWith(mapping.Key, StringComparison.OrdinalIgnoreCase))
                {
                    result = mapping;
                    return true;
                }
            }

            result = default;
            return false;
        }
    }
}
