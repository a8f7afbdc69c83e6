/*
 * Loads an assembly, reads its embedded BuildInfo.txt into BuildInfo, then scans the assembly's
 * folder for payload DLLs and keeps those that carry a non-empty InstallerFiles.zip resource. A
 * TryLoad method must succeed before the payload streams, BuildInfo or AssemblySearchDir are used.
 * IsFullInstaller reports whether both known payloads were loaded. Payload zips are later handed
 * out as resource streams that the caller reads.
 */
using System.Reflection;
using Serilog;
using Dratavo.Connect.Common.Extensions;

namespace Dratavo.Connect.Installer.Common
{
    public class EmbeddedResourceManager
    {
        public const string BUILDINFOFILENAME = "BuildInfo.txt";
        private const string BUILTPAYLOADFILENAME = "InstallerFiles.zip";
        private const int SIZEOFEMPTYPAYLOAD = 22; // 22 bytes = empty zip file per the zip standard

        private const string ResourcePayloadPrefix = "Dratavo.Connect.Installer.Resources";
        /// <summary>
        /// Matches files such as "Dratavo.Connect.Installer.Resources.Main.dll" in the top folder
        /// only.
        /// </summary>
        private const string ResourceSearchGlob = ResourcePayloadPrefix + ".*.dll";

        public const string MainResourcePayload = ResourcePayloadPrefix + ".Main";
        private const string PaResourcePayload = ResourcePayloadPrefix + ".ProtocolAdapters";

        private static readonly ILogger Log = Serilog.Log.ForContext<EmbeddedResourceManager>();

        /// <summary>
        /// The keys are fixed to the two known payload names. A null value means that payload was
        /// not loaded, and only file names equal to a key are ever loaded.
        /// </summary>
        private readonly Dictionary<string, Assembly> payloads = new()
        {
            [MainResourcePayload] = null,
            [PaResourcePayload] = null
        };

        public BuildInfo BuildInfo { get; private set; }

        public string AssemblySearchDir { get; private set; }

        public bool IsFullInstaller => payloads[MainResourcePayload] != null && payloads[PaResourcePayload] != null;

        /// <summary>
        /// Any failure is logged and turned into false. BuildInfo may already be set when a later
        /// step, such as finding no payload DLLs, throws.
        /// </summary>
        public bool TryLoadEntryAssembly()
        {
            try
            {
                var assembly = Assembly.GetEntryAssembly();
                ReadAssembly(assembly);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to load entry assembly");
                return false;
            }
        }

        public bool TryLoadAssemblyFromFile(string assemblyFileName)
        {
            try
            {
                var assembly = Assembly.LoadFile(assemblyFileName);
                ReadAssembly(assembly);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to load embedded resource file");
                return false;
            }
        }

        private void ReadAssembly(Assembly infoAssembly)
        {
            BuildInfo = GetBuildInfoParsed(infoAssembly);

            // Payload DLLs are expected to sit beside the assembly that holds the build info.
            AssemblySearchDir = Path.GetDirectoryName(infoAssembly.Location);
            var payloadDlls = Directory.GetFiles(AssemblySearchDir, ResourceSearchGlob, SearchOption.TopDirectoryOnly);

            if (payloadDlls.Length == 0)
            {
                // Finding no payload DLL at all is fatal. A single DLL that fails in the loop
                // below is only logged and skipped.
                throw new Exception("No installer payload found in " + AssemblySearchDir);
            }

            Log.Information("Found {PayloadDllsLength} payload DLL(s)", payloadDlls.Length);
            foreach (var dllPath in payloadDlls)
            {
                try
                {
                    var name = Path.GetFileNameWithoutExtension(dllPath);

                    // The file name without ".dll" must equal a dictionary key exactly, e.g.
                    // "Dratavo.Connect.Installer.Resources.Main".
                    if (payloads.ContainsKey(name))
                    {
                        var assembly = Assembly.LoadFrom(dllPath);
                        if (IsPayloadAssemblyValid(assembly))
                        {
                            payloads[name] = assembly;
                            Log.Information($"Loaded DLL {{AssemblyName}}", name);
                        }
                    }
                    else
                    {
                        Log.Warning("Unrecognized payload {DllPath}. It will not be loaded.", dllPath);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Found but failed to load payload from {DllPath}", dllPath);
                }
            }
        }

        private BuildInfo GetBuildInfoParsed(Assembly assembly)
        {
            // The resource is found by suffix. If no resource ends with BuildInfo.txt, the name is
            // null and GetManifestResourceStream throws, which the TryLoad methods catch.
            using var resourceStream = assembly.GetManifestResourceStream(GetFullName(assembly, BUILDINFOFILENAME));
            using var resourceReader = new StreamReader(resourceStream, System.Text.Encoding.UTF8);
            var content = resourceReader.ReadToEnd();
            // Sets the property as well as returning it, and ReadAssembly assigns the same object
            // again.
            BuildInfo = BuildInfo.Parse(content);
            return BuildInfo;
        }

        /// <summary>
        /// Overrides the version and build number read from the embedded build info.
        /// </summary>
        /// <param name="version"></param>
        public void Debug_OverrideEmbeddedVersion(string version)
        {
            // Writes into BuildInfo, so it needs a prior successful load.
            var versionInfo = new Dratavo.Connect.Common.ProductVersion(version);
            BuildInfo.VersionNumber = versionInfo.ToStringMajorMaintenanceMinor();
            BuildInfo.BuildNumber = versionInfo.ToStringBuild();
        }

        /// <summary>
        /// Lazy iterator that yields only loaded payloads. Each call opens new streams, which the
        /// caller must dispose.
        /// </summary>
        public IEnumerable<Stream> GetAvailablePayloadsAsMemoryStream()
        {
            foreach (var (name, assembly) in payloads)
            {
                if (assembly != null)
                {
                    Log.Debug("Loading payload {AssemblyName} as stream", name);
                    yield return GetPayloadAsMemoryStream(assembly);
                }
            }
        }

        private Stream GetPayloadAsMemoryStream(Assembly assembly) =>
            assembly.GetManifestResourceStream(GetFullName(assembly, BUILTPAYLOADFILENAME));

        private bool IsPayloadAssemblyValid(Assembly assembly)
        {
            var names = assembly.GetManifestResourceNames();
            Log.Debug("{NamesLength} resource names found", names.Length);

            if (GetFullName(assembly, BUILTPAYLOADFILENAME) == null)
            {
                Log.Error("Missing InstallerFiles.zip");
                return false;
            }
            // Opens a fresh resource stream only to read its length. A 22-byte zip is rejected and
            // a 23-byte one passes.
            if (GetPayloadAsMemoryStream(assembly).Length <= SIZEOFEMPTYPAYLOAD)
            {
                Log.Error("Size too small: {Length}", GetPayloadAsMemoryStream(assembly).Length);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the first resource name ending with the given text, or null if none does. For
        /// example, "X.Resources.InstallerFiles.zip" matches "InstallerFiles.zip".
        /// </summary>
        private string GetFullName(Assembly assembly, string simpleName) =>
            assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(simpleName));
    }
}
