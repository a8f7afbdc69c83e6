using System;
using System.Collections.Generic;
using Dratavo.Connect.Common.Logging;
using System.IO;
using System.Linq;
using Serilog;

namespace Dratavo.Connect.Common.HostAccess;

/// <summary>
/// A <see cref="FileContainer"/> class resolves and manages paths to files using path mappings.
/// </summary>
public class FileContainer
{
    private static readonly ILogger Log = new LazyLogger(typeof(FileContainer));

    /// <summary>
    /// Keys are physical folder prefixes ending in a separator, compared case-insensitively.
    /// </summary>
    private readonly SortedDictionary<string, string> sortedPathMappings;

    private readonly string rootPath;

    /// <summary>
    /// Sets the logical root path for <see cref="FileContainer"/>.
    /// This is the base, representing the top-level directory.
    /// All physical paths are relative to this root.
    /// </summary>
    /// <param name="rootPath">The logical root for <see cref="FileContainer"/> object.</param>
    public FileContainer(string rootPath)
    {
        // Root is stored as given and only combined with mapped paths in ResolvePath.
        this.rootPath = rootPath;
        sortedPathMappings = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Log.Debug("Set root path to {Path}", rootPath);
    }

    /// <summary>
    /// Defines mapping from physical path to the specific path within the file container.
    /// It differentiates the filesystem structure from the logical organization of paths
    /// within the <see cref="FileContainer"/> object.
    /// </summary>
    /// <remarks>
    /// This method adds separators between paths for robustness.
    /// So adding a mapping <code>C:/app</code> to /<code>files/8</code> with a filename of <code>db/sqlite.db3</code>
    /// will add a mapping for /<code>files/8/db/sqlite.db3</code> to <code>C:/app/db/sqlite.db3</code>
    /// </remarks>
    /// <param name="physicalPath">File system path.</param>
    /// <param name="virtualPath">Path within the file container.</param>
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

        string normalizedPhysicalPath = physicalPath; 

        // The trailing separator stops "C:/app" from matching "C:/application/..." as a prefix.
        if (!physicalPath.EndsWith(Path.DirectorySeparatorChar) && !physicalPath.EndsWith(Path.AltDirectorySeparatorChar))
        { 
            normalizedPhysicalPath = physicalPath + (physicalPath.Contains(Path.AltDirectorySeparatorChar) && !physicalPath.Contains(Path.DirectorySeparatorChar) ? Path.AltDirectorySeparatorChar : Path.DirectorySeparatorChar);
        }

        // A rooted virtual path would make Path.Combine drop the container root, so leading
        // separators are stripped.
        var normalisedVirtualPath = virtualPath.TrimStart('/', '\\'); // Remove leading separator, to allow logical paths
        
        // Re-adding the same physical folder replaces its virtual path, not duplicating it.
        sortedPathMappings[normalizedPhysicalPath] = normalisedVirtualPath;
        Log.Debug("Added mapping {PhysicalPath} -> {Path}", normalizedPhysicalPath, normalisedVirtualPath);
    }

    /// <summary>
    /// Finds a physical or logical path within the path map.
    /// </summary>
    /// <returns>The path, otherwise null.</returns>
    public virtual string ResolvePath(string physicalPath)
    {
        if (string.IsNullOrEmpty(physicalPath))
        {
            throw new ArgumentException("Physical path cannot be null or empty", nameof(physicalPath));
        }

        if (!TryFindVirtualPath(physicalPath, out var virtualFolder))
        {
            Log.Warning("Resolved {PhysicalPath} -> null", physicalPath);
            return null;
        }

        // The separator is part of the key, so the relative part has no leading separator; e.g.
        // "C:/app/db/x" with key "C:/app/" and value "files/8" under root "/r" gives
        // "/r/files/8/db/x".
        var relativePath = physicalPath.TrimPrefix(virtualFolder.Key);
        var resolvedPath = Path.Combine(rootPath, virtualFolder.Value, relativePath);
        Log.Debug("Resolved {PhysicalPath} -> {Path}", physicalPath, resolvedPath);

        return resolvedPath;
    }

    /// <summary>
    /// Finds a logical path within the path map.
    /// </summary>
    /// <param name="physicalPath">The physical path to search by.</param>
    /// <param name="result">The resultant single node found within the path map.</param>
    /// <returns>True if found, otherwise false.</returns>
    private bool TryFindVirtualPath(string physicalPath, out KeyValuePair<string, string> result)
    {
        // In reverse ordinal order, a longer nested prefix sorts after its parent, so the most
        // specific mapping is tried first, e.g. "C:/app/db/" before "C:/app/".
        foreach (var possiblePhysicalPath in sortedPathMappings.Reverse())
        {
            // Only exact prefix matches count; the two separator kinds are not treated as equal
            // here.
            if (physicalPath.StartsWith(possiblePhysicalPath.Key, StringComparison.OrdinalIgnoreCase))
            {
                result = possiblePhysicalPath;
                return true;
            }
        }
        result = default;
        return false;
    }
}
