/*
 * Shared installer routines: unpacking embedded zip payloads, validating certificates from a
 * configuration view, running external programs, choosing an install mode from versions, finding
 * the installed location and probing for a .NET runtime. The version helpers form one chain.
 * GetRequiredDotNetVersion maps a product version to a target-framework folder name,
 * BuildVersionedRelativePathExePath writes that name into a relative exe path, and
 * BuildCertFolderPathRelativeToExec builds the Certificates folder from the result.
 * DetermineUpdateTypeFromVersion compares the embedded build version with the installed version
 * and with the per-service versions read through GetPAVersionDictionary.
 */
using Newtonsoft.Json;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate.Validation;
using Dratavo.IoT.Common.Definitions.FileStoreModels;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Installer.Common.Configuration;
using Dratavo.IoT.LoggingService.Models;
using Dratavo.IoT.ManagementServer.Client.Certificate;
using Dratavo.IoT.ManagementServer.WebEntities;
using System.Diagnostics;
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Dratavo.IoT.Installer.Common
{
    public static class InstallerHelper
    {
        public const string BaseUrlTemplate = "https://{0}/Connect/";
        private static readonly ILogger Log = new LazyLogger(typeof(InstallerHelper));
        public const string SilentInstallerExec = "Dratavo.IoT.SilentInstaller.exe";
        // Configuration keys per service that are no longer kept in the service's JSON configuration file.
        private static Dictionary<ServiceNamesEnum, List<string>> ObsoleteConfigPropertiesByServiceName { get; } = new()
        {
            [ServiceNamesEnum.DRATAVOConnectConfigurationManager] = ["ClientSettingsProvider.ServiceUri", "ClientSettingsProvider", ..MsAppConfigConstants.MigratedFromJsonFileToDb],
            [ServiceNamesEnum.DRATAVOLoggingService] = [..LsCommonConstants.MigratedFromJsonFileToDb],
            [ServiceNamesEnum.DRATAVOFileStore] = [..FileStoreCommonConstants.MigratedFromJsonFileToDb]
        };

        /// <summary>
        /// Matches a framework folder enclosed by backslashes, such as "\net6.0\" or "\net472\". A
        /// segment at the start of the path, or one written with forward slashes, does not match
        /// and is left unchanged.
        /// </summary>
        private static readonly Regex RelativePathDotNetRegex = new Regex(@"\\net[\d\.]+\\", RegexOptions.Compiled);

        // Extract files required based on type and provided source directory
        public static void ExtractFilesTo(string destinationDirectory, EmbeddedResourceManager embeddedResources, ILogger? log = null, string? prefix = null)
        {
            // When no logger is passed, all logging is skipped, but a failure is still rethrown
            // after the catch.
            log?.Debug($"Extracting files to {destinationDirectory}...");
            log?.Debug($"Source prefix: {{Prefix}}", prefix);
            try
            {
                var payloadStreams = embeddedResources.GetAvailablePayloadsAsMemoryStream();
                foreach (var payloadStream in payloadStreams)
                {
                    log?.Debug("resource stream contains {PayloadStreamLength} bytes", payloadStream.Length);
                    // Each payload is opened as its own zip archive, and all of them are extracted
                    // into the same destination in the order the resource manager returns them.
                    var zipArchive = new ZipArchive(payloadStream);
                    var entryCount = zipArchive.Entries.Count;
                    var logMessage = $"resource stream contains {entryCount} zip entries";
                    // An archive with zero entries is only logged as an error; extraction is still
                    // called and the loop moves on to the next payload.
                    if (entryCount == 0)
                    {
                        log?.Error(logMessage);
                    }
                    else
                    {
                        log?.Debug(logMessage);
                    }

                    zipArchive.ExtractToDirectoryWithExistingFiles(destinationDirectory, false, prefix);
                    // The stream is closed only after a successful extraction. If extraction
                    // throws, the catch rethrows and the remaining payloads are not processed.
                    payloadStream.Close();
                    payloadStream.Dispose();
                }
            }
            catch (Exception ex)
            {
                log?.Error(ex, "extracting files");
                // A bare throw keeps the original stack trace, so callers see the same exception
                // that was just logged.
                throw;
            }
        }

        /// <summary>
        /// Takes the first certificate entry with the given purpose, decodes its Base64 value and
        /// validates it through CertificateHelper with a private key required. The Exportable and
        /// PersistKeySet flags keep that key exportable and stored after import. A missing entry,
        /// an empty value or a failed validation throws; invalid Base64 makes
        /// Convert.FromBase64String throw a FormatException.
        /// </summary>
        public static (X509Certificate2, string) ValidateAndGetCert(ConfigSystemView configuration, ConfigCertificatePurposes purpose, X509Certificate2? rootCert)
        {
            var certificate = configuration.Certificates.FirstOrDefault(x => x.Purpose == purpose);
            if (certificate == null || string.IsNullOrEmpty(certificate.Value))
            {
                throw new Exception($"Certificate with purpose = {purpose} is not present");
            }
            
            var certPassword = certificate.Password;
            var certificaValidationRequest = new CertificateValidationRequest
            {
                CertificateBytes = Convert.FromBase64String(certificate.Value),
                Password = certPassword,
                StorageFlags = X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet,
                RootToValidateAgainst = rootCert,
                IsCustomRoot = rootCert == null,
                MustHavePrivateKey = true
            };
            var certValidationResult = CertificateHelper.ValidateCertificateBytes(certificaValidationRequest);
            
            if (!certValidationResult.IsSuccess)
            {
                throw new Exception($"Certificate validation (for purpose = {purpose}) failed: {certValidationResult.Error}");
            }
            
            return (certValidationResult.X509Certificate2, certPassword!);
        }

        // Runs External Process. Capture std Out for Offline installer to write in logs
        public static int RunProcess(string exePath, string? arguments = null, ILogger? log = null, bool runWithConsoleWindow = false)
        {
            // Run external process
            var process = new Process();
            // Runs the program with its working directory set to the exe's own folder and returns
            // the exit code. Only standard output is redirected, and it is read to the end before
            // WaitForExit, so a full output pipe cannot stall the child while the parent waits.
            var startInfo = process.StartInfo;
            startInfo.FileName = exePath;
            if (!runWithConsoleWindow)
            {
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.CreateNoWindow = true;
            }
            startInfo.RedirectStandardOutput = true;
            // UseShellExecute must be false, otherwise Process does not allow redirecting standard
            // output.
            startInfo.UseShellExecute = false;
            if (!string.IsNullOrEmpty(arguments))
            {
                startInfo.Arguments = arguments;
            }
            var exeFolderPath = Path.GetDirectoryName(exePath);
            startInfo.WorkingDirectory = exeFolderPath;
            log?.Debug($"Executing {{StartInfoFileName}} with params {{StartInfoArguments}}", startInfo.FileName, startInfo.Arguments);
            process.Start();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            log?.Debug("Program Output:");
            log?.Debug(output);
            var exitCode = process.ExitCode;
            log?.Debug("EXIT CODE " + exitCode.ToString());
            return exitCode;
        }

        public static bool DetermineUpdateTypeFromVersion(EmbeddedResourceManager embeddedResources,
            Dictionary<ServiceNamesEnum, ServiceConfig> serviceConfigs, out InstallMode? installMode, out ProductVersion? installerVersion,
            out ProductVersion? existingVersion, out ProductVersion? expectedUpdateVersion)
        {
            var productVersionForLicensing = embeddedResources.BuildInfo.GetProductVersionForLicensing();
            installerVersion = new ProductVersion(productVersionForLicensing);
            // Version of service with greater version (upgrade path)
            existingVersion = VersionHelper.GetExistingVersion();
            // Matching product versions alone do not give UpdateConfig: every per-service version
            // found must also equal the installer version.
            if (installerVersion == existingVersion && ArePAsOfSameVersion(serviceConfigs, installerVersion))
            {
                installMode = InstallMode.UpdateConfig;
                expectedUpdateVersion = existingVersion;
                return true;
            }
            // The second value from VersionOrder becomes expectedUpdateVersion on every path after
            // this point, including the path that returns false.
            var (lhsOK, rhsPossibleVersion) = VersionOrder.IsUpdateAllowed(existingVersion, installerVersion);
            expectedUpdateVersion = rhsPossibleVersion;
            if (lhsOK)
            {
                installMode = InstallMode.UpdateVersion;
                return true;
            }
            // When VersionOrder does not allow the update, an installer that is strictly newer
            // than its suggested version still counts as a version update.
            if (expectedUpdateVersion != null && installerVersion > expectedUpdateVersion)
            {
                installMode = InstallMode.UpdateVersion;
                return true;
            }
            Log.Debug($"Installed version of Connect ({{ExistingVersion}}) is newer than the version of the installer ({{InstallerVersion}})",
                existingVersion, installerVersion);
            // Reached when neither the allowed path nor the newer-than-suggested path applies;
            // installMode is null and the caller receives false.
            installMode = null;
            return false;
        }

        public static string GetCurrentInstallationPath()
        {
            // The first service whose name contains "SOTICONNECT" is used, in whatever order WMI
            // returns matches. When none is found, null is returned.
            var serviceDescription = WMIServiceHelper.GetServiceInfo("SOTICONNECT")
                .FirstOrDefault();
            if (serviceDescription == null)
                return null!;
            var path = serviceDescription.PathName.TrimAfter("\\Dratavo.IoT.");
            // Leading quote characters are stripped because a service's stored path may be quoted.
            return path.TrimStart('"', '\'');
        }

        /// <summary>
        /// Reads runtimeOptions.tfm from Dratavo.IoT.SilentInstaller.runtimeconfig.json in the app
        /// base directory and turns the first character after removing "net" into a number:
        /// "net8.0" becomes "8.0", then '8', then 8. A missing file, a parse error, a missing key
        /// or an empty value gives -1. Messages go to the console, not to the logger.
        /// </summary>
        public static int getDotNetVersion()
        {
            var dotnetProbePath = "Dratavo.IoT.SilentInstaller.runtimeconfig.json";
            try
            {
                var json = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, dotnetProbePath)))!;
                var tfm = json["runtimeOptions"]?["tfm"]?.ToString();

                if (tfm != null)
                {
                    Console.WriteLine("Target Framework: " + tfm);
                    if (!((IEnumerable<char>)tfm).IsNullOrEmpty())
                    {
                        var majorVersionDigit = tfm.Replace("net", "")[0];
                        return Convert.ToInt32(majorVersionDigit.ToString());
                    }
                    return -1;
                }
                else
                {
                    Console.WriteLine("TargetFramework not found");
                    return -1;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred: " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// On -1 the folder probe looks for names starting with "-1.", finds none and returns
        /// false, while dotnetVersion still reports -1 to the caller.
        /// </summary>
        public static bool isLatestDotNetInstalled(out int dotnetVersion)
        {
            var requiredDotnetVersion = getDotNetVersion();
            dotnetVersion = requiredDotnetVersion;
            return IsDotNetInstalled(requiredDotnetVersion);
        }

        /// <summary>
        /// Both the NETCore.App and AspNetCore.App shared folders under Program Files\dotnet must
        /// each hold a version folder starting with "N.". For 8, an "8.0.5" folder in both passes,
        /// while one present only in NETCore.App fails. A missing shared folder raises
        /// DirectoryNotFoundException, which is logged and returned as false; other IO errors
        /// propagate to the caller.
        /// </summary>
        private static bool IsDotNetInstalled(int requiredDotnetVersion)
        {
            var programFilesDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            var dotnetBasePaths = new List<string>
            {
                Path.Combine(programFilesDirectoryPath, "dotnet\\shared\\Microsoft.NETCore.App\\"),
                Path.Combine(programFilesDirectoryPath, "dotnet\\shared\\Microsoft.AspNetCore.App\\")
            };
            try
            {
                foreach (var path in dotnetBasePaths)
                {
                    // EnumerateDirectories yields full paths, and removing the base path leaves
                    // only the version folder name, such as "8.0.5".
                    var installedDotnetVersions = Directory.EnumerateDirectories(path).Select(a => a.Replace(path, ""));
                    // The trailing dot keeps version 8 from matching a folder like "80.1.0".
                    if (!installedDotnetVersions.Any(p => p.StartsWith($"{requiredDotnetVersion}.")))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (DirectoryNotFoundException ex)
            {
                Log.Error(ex, ".NET{RequiredDotnetVersion} is not installed", requiredDotnetVersion);
                return false;
            }
        }

        public static bool IsDotNetInstalled(string dotnetVersion, out int numericalVersion)
        {
            // The text left after removing "net", up to the first dot, must be a whole integer,
            // e.g. "net8.0" → 8, "net472" → 472.
            // Otherwise false is returned without probing any folders.
            return int.TryParse(dotnetVersion.Replace("net", string.Empty).Split('.')[0], out numericalVersion) && InstallerHelper.IsDotNetInstalled(numericalVersion);
        }

        public static List<string>? GetConfigKeysToRemove(ServiceNamesEnum serviceName)
        {
            // Returns the map's own list, not a copy, so a caller that edits it changes the shared
            // entry. Services with no obsolete keys get null.
            return ObsoleteConfigPropertiesByServiceName.TryGetValue(serviceName, out var keys) ? keys : null;
        }

        private static Dictionary<ServiceNamesEnum, ProductVersion> GetPAVersionDictionary(Dictionary<ServiceNamesEnum, ServiceConfig> serviceConfigs)
        {
            var dictionary = new Dictionary<ServiceNamesEnum, ProductVersion>();
            // Only services in Installer.PAsList that also have an entry in serviceConfigs are
            // read, and an entry whose version comes back null is left out.
            foreach (var paService in Installer.PAsList)
            {
                if (serviceConfigs.ContainsKey(paService))
                {
                    var version = VersionHelper.GetPAVersion(serviceConfigs[paService]?.AppSettingsDestinationPath);
                    if (version != null)
                    {
                        dictionary.Add(paService, version);
                    }
                }
            }
            return dictionary;
        }

        private static bool ArePAsOfSameVersion(Dictionary<ServiceNamesEnum, ServiceConfig> serviceConfigs, ProductVersion installerVersion)
        {
            var paVersions = GetPAVersionDictionary(serviceConfigs);
            // All returns true on an empty set, so when no per-service version is found the
            // versions count as the same.
            return paVersions.Values.All(a => a == installerVersion);
        }

        public static string GetRequiredDotNetVersion(ProductVersion version)
        {
            // The thresholds are checked newest first, so a version at or above 2024.2.0 gets
            // net8.0 even though it also passes the 2.5 test; anything below 2.5 falls back to
            // net472.
            if (version >= new ProductVersion("2024.2.0"))
                return "net8.0";
            if (version >= new ProductVersion("2.5"))
                return "net6.0";
            return "net472";
        }
    
        public static bool TryCreateWebhookReceiverUri(string whrAddressHost, out Uri webhookUri)
        {
            var whrUriString = $"https://{whrAddressHost}:{5551}/";
            return Uri.TryCreate(whrUriString, UriKind.Absolute, out webhookUri) && webhookUri.Scheme == Uri.UriSchemeHttps;
        }

        /// <summary>
        /// If <paramref name="version"/> is given, normalizes the .NET version folder part of the relative path based on the given version
        /// and returns the updated path.<br/>
        /// If version is null, returns the path unchanged.
        /// </summary>
        public static string BuildVersionedRelativePathExePath(string relativePath, ProductVersion? version)
        {
            if (version != null)
            {
                var dotNetVersion = GetRequiredDotNetVersion(version);
                // For example, "Svc\net6.0\Svc.exe" with a version at or above 2024.2.0 becomes
                // "Svc\net8.0\Svc.exe". Every matching segment is replaced, and a path without one
                // comes back unchanged.
                return RelativePathDotNetRegex.Replace(relativePath, "\\" + dotNetVersion + "\\");
            }
            return relativePath;
        }

        /// <summary>
        /// Returns the product-version-aware fullpath to the root-level <c>Certificates</c> folder, based on the specified install directory and
        /// relative path to the executable within the file archive (source path) on the server.
        /// </summary>
        public static string BuildCertFolderPathRelativeToExec(string installDir, string relativeExePath, ProductVersion version)
        {
            // Trace: installDir "C:\Inst" and exe path "A\B\net6.0\x.exe" give the directory
            // "A\B\net8.0". Adding "../../../Certificates" climbs three levels, and GetFullPath
            // resolves the result to "C:\Inst\Certificates".
            var relativePathDefault = "../../../Certificates";
            var relativePath = BuildVersionedRelativePathExePath(relativeExePath, version);
            var parentFolderContainingBin = Path.GetDirectoryName(relativePath);
            var fullPathEntity = Path.Combine(installDir, parentFolderContainingBin!, relativePathDefault);
            return Path.GetFullPath(fullPathEntity);
        }
    }
}
