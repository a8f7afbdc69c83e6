/*
 * Builds a zip archive of a portable installer from an existing installer directory. The source
 * directory is copied into a random temp folder, files matching any registered exclusion predicate
 * are deleted, in-memory extra files are written, legacy-named copies of the silent installer
 * files are added, and the folder is zipped into a MemoryStream. IncludeFile and ExcludeFilesWhere
 * must be called before BuildArchiveStream, because the filter list and the extra files are read
 * only there. A separate static helper finds which runtime-specific installer folders are
 * available.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.HostAccess;

namespace Dratavo.Connect.Installer.Common;

public class PortableInstallerBuilder
{
    private readonly string srcInstallerDir;
    
    private readonly Dictionary<string, byte[]> additionalFiles = new();
    private readonly List<Func<string, bool>> filters = [];

    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    private const string NewPrefix = "Dratavo.Connect";
    private const string OldPrefix = "Dratavo.IoT";

    private PortableInstallerBuilder(string srcInstallerDir)
    {
        this.srcInstallerDir = srcInstallerDir;
    }

    /// <summary>
    /// The four preset filters test only the bare file name, so a ".log" or ".pdb" file in any
    /// subfolder is removed too.
    /// </summary>
    public static PortableInstallerBuilder CreateFromExistingInstaller(string srcInstallerDir) =>
        new PortableInstallerBuilder(srcInstallerDir)
            .ExcludeFilesWhere(fileName => fileName.EndsWith(".log"))
            .ExcludeFilesWhere(fileName => fileName.EndsWith(".pdb"))
            .ExcludeFilesWhere(fileName => fileName.StartsWith("Dratavo.Connect.Installer.Resources.Main")) //Installer resources are already unpacked on the point of executing the installer by the user
            .ExcludeFilesWhere(fileName => fileName.Equals("DRATAVO Connect Installer.exe")); //We don't want to include the installer itself, since it will get replaced;

    public static Dictionary<RuntimeIdentifier, string> GetAvailableInstallerSourcePaths(
        EmbeddedResourceManager embeddedResourceManager)
    {
        // WinX64 is always present and points at AssemblySearchDir itself; Linux entries are added
        // only when a sibling folder named after the runtime identifier exists.
        var result = new Dictionary<RuntimeIdentifier, string>
        {
            [RuntimeIdentifier.WinX64] = embeddedResourceManager.AssemblySearchDir
        };

        var assemblyDirectory = Path.GetDirectoryName(embeddedResourceManager.AssemblySearchDir);
        // If AssemblySearchDir has no parent, as with a root path, only the WinX64 entry is
        // returned.
        if (string.IsNullOrEmpty(assemblyDirectory))
            return result;

        // For example, a search dir of "C:\app\bin" gives the parent "C:\app", and the folder
        // checked is "C:\app" joined with the LinuxX64 identifier value.
        var linuxX64Path = Path.Combine(assemblyDirectory, RuntimeIdentifier.LinuxX64.Value);
        if (Path.Exists(linuxX64Path))
            result[RuntimeIdentifier.LinuxX64] = linuxX64Path;

        var linuxArm64Path = Path.Combine(assemblyDirectory, RuntimeIdentifier.LinuxArm64.Value);
        if (Path.Exists(linuxArm64Path))
            result[RuntimeIdentifier.LinuxArm64] = linuxArm64Path;

        return result;
    }
    
    public PortableInstallerBuilder IncludeFile(string fileName, byte[] content)
    {
        // Dictionary.Add throws ArgumentException if the same file name is included twice.
        additionalFiles.Add(fileName, content);
        return this;
    }

    public PortableInstallerBuilder ExcludeFilesWhere(Func<string, bool> filter)
    {
        // Filters are OR-combined: a file is excluded as soon as any one predicate returns true.
        filters.Add(filter);
        return this;
    }

    /// <summary>
    /// Copies the new-named silent installer launcher/runtime files under their legacy names,
    /// so both names exist side by side in the given directory.
    /// </summary>
    private static void AddLegacyNameAliases(string dir)
    {
        string[] filesToAlias =
        [
            $"{NewPrefix}.SilentInstaller.deps.json",
            $"{NewPrefix}.SilentInstaller.runtimeconfig.json",
            $"{NewPrefix}.SilentInstaller.exe",
            $"{NewPrefix}.SilentInstaller.dll.config"
        ];
        foreach (var newFile in filesToAlias)
        {
            var sourcePath = Path.Combine(dir, newFile);
            if (!File.Exists(sourcePath))
            {
                Log.Debug("-    Skipping legacy alias for {FileName} (source not found)", newFile);
                continue;
            }

            // Only the prefix in front of ".SilentInstaller" is swapped, e.g.
            // "Dratavo.Connect.SilentInstaller.exe" becomes "Dratavo.IoT.SilentInstaller.exe";
            // the rest of the name is kept.
            var legacyFileName = newFile.Replace(NewPrefix + ".SilentInstaller", OldPrefix + ".SilentInstaller");
            var legacyFilePath = Path.Combine(dir, legacyFileName);
            // With overwrite set, a legacy-named file already copied from the source is replaced
            // by the new-named one.
            File.Copy(sourcePath, legacyFilePath, overwrite: true);
            Log.Debug("-    Added legacy alias {LegacyFileName} -> {FileName}", legacyFileName, newFile);
        }
    }

    public Stream BuildArchiveStream()
    {
        var tempDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        
        Log.Debug("Building portable installer at {TempDir}", tempDir);
        
        try
        {
            Directory.CreateDirectory(tempDir);
            FileSystem.CopyDirectoryContents(srcInstallerDir, tempDir, true, null);
            
            Log.Debug("-    Copied source installer from {SrcInstallerDir} to {TempDir}", srcInstallerDir, tempDir);

            // The file list is read once before any deletion, and the search includes all
            // subdirectories.
            var files = Directory.GetFiles(tempDir, "*", SearchOption.AllDirectories);

            foreach (var file in files)
            {
                var fileName = Path.GetFileName(file);
                
                // Only the bare file name is passed to the predicates, so files with the same name
                // in different folders are all excluded together.
                if (filters.Any(predicate => predicate(fileName)))
                {
                    Log.Debug("-    Excluding file {FileName}", fileName);
                    File.Delete(file);
                }
            }
            
            foreach (var (fileName, content) in additionalFiles)
            {
                Log.Debug("-    Adding additional file {FileName}", fileName);
                // Extra files are written after filtering, so the filters never remove them;
                // File.Create truncates any source file with the same name.
                using var fileStream = File.Create(Path.Combine(tempDir, fileName), content.Length);
                fileStream.Write(content);
            }

            // Aliasing runs last, so a SilentInstaller file supplied through IncludeFile also gets
            // its legacy copy.
            AddLegacyNameAliases(tempDir);

            Log.Debug("-    Creating archive...");
            
            var result = new MemoryStream();
            // With includeBaseDirectory false, the temp folder's contents sit at the archive root
            // rather than under a random folder name.
            ZipFile.CreateFromDirectory(tempDir, result, CompressionLevel.Optimal, includeBaseDirectory: false);
            
            Log.Debug("-    Done");
            
            // The stream is rewound so the caller reads from the start; the caller owns it and
            // must dispose it.
            result.Seek(0, SeekOrigin.Begin);
            return result;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Exception when building portable installer archive");
            // The bare rethrow keeps the original stack trace, and the finally block still removes
            // the temp folder.
            throw;
        }
        finally
        {
            // Guarantee cleanup regardless of success or failure
            try { Directory.Delete(tempDir, recursive: true); }
            catch { /* best-effort — ignore cleanup failures */ }
        }
    }
}
