using System.IO.Compression;
using System.Reflection;
using Serilog;
using Dratavo.IoT.Common.HostAccess;

namespace Dratavo.IoT.Installer.Common
{
    /// <summary>
    /// Builds the portable installer package (.zip).
    /// Enables the Installer to zip itself up with the option to removed embedded resources, and
    /// the ability to <see cref="IncludeFile"/> or <see cref="ExcludeFilesWhere"/> within the source
    /// directory before packaging.
    /// </summary>
    /// <example>
    /// PortableInstallerBuilder.CreateFromExistingInstaller(embeddedResources)
    ///     .IncludeFile("config_quick_install.xml", Encoding.UTF8.GetBytes(xmlString))
    ///     .ExcludeFilesWhere(fileName => fileName.EndsWith(".config"))
    ///     .BuildArchiveStream();
    /// </example>
    public class PortableInstallerBuilder
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string srcInstallerDir;
        private readonly Dictionary<string, byte[]> additionalFiles = new Dictionary<string, byte[]>();
        private readonly List<Func<string, bool>> filters = new List<Func<string, bool>>();

        private PortableInstallerBuilder(EmbeddedResourceManager embeddedResources)
        {
            srcInstallerDir = embeddedResources.AssemblySearchDir;
        }

        /// <summary>
        /// Creates a new PortableInstallerBuilder from an existing installer.  Will remove embedded resource DLLs and apply other filters by default.
        /// </summary>
        public static PortableInstallerBuilder CreateFromExistingInstaller(EmbeddedResourceManager embeddedResources)
        {
            // Filters match only the bare file name, so a file with that name in any subfolder is
            // also excluded. The protocol adapter payload DLL is not removed by these defaults.
            return new PortableInstallerBuilder(embeddedResources)
                .ExcludeFilesWhere(fileName => fileName.EndsWith(".log"))
                .ExcludeFilesWhere(fileName => fileName.EndsWith(".pdb"))
                .ExcludeFilesWhere(fileName => fileName.StartsWith(EmbeddedResourceManager.MainResourcePayload))
                .ExcludeFilesWhere(fileName => fileName.Equals("DRATAVO Connect Installer.exe"));
        }

        /// <summary>
        /// Adds a file based on source bytes.  Will overwrite the file in the package if it already exists
        /// </summary>
        public PortableInstallerBuilder IncludeFile(string fileName, byte[] content)
        {
            // Dictionary.Add throws ArgumentException when the same file name is added twice,
            // despite the overwrite wording above. Overwriting happens only against files already
            // copied from the source.
            additionalFiles.Add(fileName, content);
            return this;
        }

        /// <summary>
        /// Exclude any file matching the <paramref name="filter"/> function
        /// </summary>
        public PortableInstallerBuilder ExcludeFilesWhere(Func<string, bool> filter)
        {
            filters.Add(filter);
            return this;
        }

        /// <summary>
        /// Builds the portable installer and returns it as an archive (.zip) stream.
        /// </summary>
        public Stream BuildArchiveStream()
        {
            var tempWorkDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Log.Debug("Building portable installer at {TempDir}", tempWorkDir);

            try
            {
                Directory.CreateDirectory(tempWorkDir);
                FileSystem.CopyDirectoryContents(srcInstallerDir, tempWorkDir);
                Log.Debug("-    Copied source installer from {SrcInstallerDir} to {TempDir}", srcInstallerDir, tempWorkDir);

                // Filters run before the added files are written, so added files are never
                // excluded.
                foreach (var filePath in Directory.GetFiles(tempWorkDir, "*", SearchOption.AllDirectories))
                {
                    var fileName = Path.GetFileName(filePath);
                    if (filters.Any(predicate => predicate(fileName)))
                    {
                        Log.Debug("-    Excluding file {FileName}", fileName);
                        File.Delete(filePath);
                    }
                }

                foreach (var (fileName, content) in additionalFiles)
                {
                    Log.Debug("-    Adding additional file {FileName}", fileName);
                    // The file name is joined to the work directory as given, so a name with
                    // subfolders needs those folders to exist.
                    using var fileStream = File.Create(Path.Combine(tempWorkDir, fileName), content.Length);
                    fileStream.Write(content);
                }

                Log.Debug("-    Creating archive...");
                // The caller owns the returned stream, and it is rewound to the start first.
                var outputStream = new MemoryStream();
                ZipFile.CreateFromDirectory(tempWorkDir, outputStream, CompressionLevel.Optimal, false);
                Log.Debug("-    Done");
                outputStream.Seek(0, SeekOrigin.Begin);
                return outputStream;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception when building portable installer archive");
                throw;
            }
            finally
            {
                // The temp copy is removed on both success and failure; the archive already lives
                // in memory.
                try { Directory.Delete(tempWorkDir, true); } catch { /* Failure to clean-up doesn't matter if it doesn't work */ }
            }
        }
    }
}
