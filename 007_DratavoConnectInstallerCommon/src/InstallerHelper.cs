/*
 * Static helpers for the installer. They extract embedded zip payloads to disk, retrying on IO
 * errors, and validate certificates taken from configuration. They choose between a config-only
 * update and a version update by comparing the installer version, the installed version and the
 * per-service versions. They find the current install location and the installed services, and
 * rewrite relative executable paths for a target product version, from which certificate folders
 * are derived. On Linux they also ensure the service user exists and set ownership and permissions
 * on the install, connect and log directories.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Polly;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate.Validation;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.RegularExpressions;
using Dratavo.Connect.Installer.Common.Configuration;
using Dratavo.Connect.LoggingService.Models;
using Dratavo.Connect.ManagementServer.WebEntities;
using static Dratavo.Connect.Installer.Common.AdminUtilityHelper;

namespace Dratavo.Connect.Installer.Common;

public static class InstallerHelper
{
    public const string BaseUrlTemplate = "https://{0}/Connect/";

    private static readonly ILogger Log = new LazyLogger(typeof(InstallerHelper));

    /// <summary>
    /// Config keys to strip per service, read through GetConfigKeysToRemove. The SOTICONNECTMS list
    /// joins two fixed keys with the keys migrated to the database. Services absent from this map
    /// get null instead of an empty list.
    /// </summary>
    private static Dictionary<ServiceNamesEnum, List<string>> ObsoleteConfigPropertiesByServiceName = new Dictionary
    <ServiceNamesEnum, List<string>>
    {
        {
            ServiceNamesEnum.SOTICONNECTMS, new List<string>

            {
                    "ClientSettingsProvider.ServiceUri",
                    "ClientSettingsProvider"
            }.Concat(MsAppConfigConstants.MigratedFromJsonFileToDb).ToList()

        },
            {
            ServiceNamesEnum.SOTICONNECTLS, LsCommonConstants.MigratedFromJsonFileToDb.ToList()
            },
            {
            ServiceNamesEnum.SOTICONNECTFSS, Dratavo.Connect.Common.Definitions.FileStoreModels.FileStoreCommonConstants.MigratedFromJsonFileToDb.ToList()
            }
    };


    public static void ExtractFilesTo(
        string destinationDirectory,
        EmbeddedResourceManager embeddedResources,
        ILogger? log = null,
        string? prefix = null)
    {
        log?.Debug($"Extracting files to {destinationDirectory}...");
        log?.Debug("Source prefix: {Prefix}", prefix);

        // Policy to mitigate the error encountered during Agent deployment: "The process cannot access the file [X] because it is being used by another process." (INST-3668)
        var policy = Policy
            .Handle<IOException>()
            .WaitAndRetry(
                3,
                attempt => TimeSpan.FromSeconds(5 * Math.Pow(2, attempt - 1)),
                (exception, delay, attempt, _) =>
                {
                    // This is logged before the retry operation is executed. So the first time this is executed it will be "retry 1/3"
                    log?.Warning(exception, "Extraction failed due to file in use (attempt {Attempt}), retrying in {DelayMs}ms...", attempt, (int)delay.TotalMilliseconds);
                });

        // The retry delay is 5·2^(attempt−1) seconds, so 5s, 10s and 20s, giving up to four runs
        // in all. Only IOException is retried; anything that escapes, including a fourth
        // IOException, is logged and rethrown.
        try
        {
            // The whole loop sits inside the policy, so each retry calls
            // GetAvailablePayloadsAsMemoryStream again and starts over from the first payload,
            // re-extracting archives that had already been written.
            policy.Execute(() =>
            {
                var payloadStreams = embeddedResources.GetAvailablePayloadsAsMemoryStream();

                foreach (var payloadStream in payloadStreams)
                {
                    log?.Debug("resource stream contains {PayloadStreamLength} bytes", payloadStream.Length);

                    var archive = new ZipArchive(payloadStream);
                    var entryCount = archive.Entries.Count;
                    var message = $"resource stream contains {entryCount} zip entries";

                    // An empty archive is only logged as an error; extraction still runs and no
                    // exception is raised.
                    if (entryCount == 0)
                        log?.Error(message);
                    else
                        log?.Debug(message);

                    archive.ExtractToDirectoryWithExistingFiles(destinationDirectory, removePrefixFromEntryNames: false, prefix);
                    payloadStream.Close();
                    payloadStream.Dispose();
                }
            });
        }
        catch (Exception e)
        {
            log?.Error(e, "extracting files");
            throw;
        }
    }

    public static (X509Certificate2, string) ValidateAndGetCert(
        ConfigSystemView configuration,
        ConfigCertificatePurposes purpose,
        X509Certificate2? rootCert = null
    )
    {
        // The first certificate with the requested purpose wins. A matching entry whose Value is
        // null or empty is treated the same as no entry.
        var cert = configuration.Certificates.FirstOrDefault(x => x.Purpose == purpose);

        var noCert = cert != null && string.IsNullOrEmpty(cert.Value);
        if (cert is null || noCert) throw new($"Certificate with purpose = {purpose} is not present");

        // IsCustomRoot is true exactly when no root certificate is passed in.
        var isCustomRoot = rootCert is null; // custom root (e.g. from network) can expire

        // Value is base64, so malformed text throws FormatException before validation runs. The
        // certificate must carry a private key, and its key is loaded as exportable and persisted.
        var certValidationResult = CertificateHelper.ValidateCertificateBytes(new()
        {
            CertificateBytes = Convert.FromBase64String(cert.Value),
            Password = cert.Password,
            StorageFlags = X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet,
            RootToValidateAgainst = rootCert,
            IsCustomRoot = isCustomRoot,
            MustHavePrivateKey = true
        });

        if (!certValidationResult.IsSuccess)
            throw new($"Certificate validation (for purpose = {purpose}) failed: {certValidationResult.Error}");

        // The caller gets the validated certificate together with the password it was opened with.
        return (certValidationResult.X509Certificate2!, cert.Password!);
    }

    public static bool DetermineUpdateTypeFromVersion(EmbeddedResourceManager embeddedResources, Dictionary<ServiceNamesEnum, ServiceConfig> serviceConfigs, out InstallMode? installMode, out ProductVersion installerVersion, out ProductVersion existingVersion, out ProductVersion expectedUpdateVersion)
    {
        var installerProductVersion = embeddedResources.BuildInfo.GetProductVersionForLicensing();
        installerVersion = new ProductVersion(installerProductVersion);
        existingVersion = VersionHelper.GetExistingVersion();

        // A config-only update needs an equal installer and installed version, and every service's
        // readable version must also match. Services whose version cannot be read are ignored, so
        // with none readable this check passes.
        if (installerVersion == existingVersion && ArePAsOfSameVersion(serviceConfigs, installerVersion))
        {
            installMode = InstallMode.UpdateConfig;
            expectedUpdateVersion = existingVersion;
            return true;
        }

        // expectedUpdateVersion is whatever version VersionOrder reports as the current one. It
        // may be null, which the next fallback check guards against.
        var (isUpdateAllowed, currentVersionFound) = VersionOrder.IsUpdateAllowed(existingVersion, installerVersion);
        expectedUpdateVersion = currentVersionFound;

        if (isUpdateAllowed)
        {
            installMode = InstallMode.UpdateVersion;
            return true;
        }

        // Fallback: an installer newer than the found version still yields a version update even
        // when the version order refuses it.
        if (expectedUpdateVersion != null && installerVersion > expectedUpdateVersion) // upgrade is newer than previously installed version but did not follow version order
        {
            installMode = InstallMode.UpdateVersion;
            return true;
        }

        Log.Debug("Installed version of Connect ({InstallerVersion}) is newer than the version of the installer ({ExistingVersion})", installerVersion, existingVersion);
        // Reaching here means no update path applies; the out mode is null and the method returns
        // false.
        installMode = null;
        return false;
    }

    public static string GetCurrentInstallationPath(this IServiceInstaller serviceInstaller)
    {
        // Only the first service info returned for "SOTICONNECT" is used. Having none yields null
        // rather than throwing.
        var existingServiceInfo = serviceInstaller.GetServiceInfo("SOTICONNECT").FirstOrDefault();
        if (existingServiceInfo == null)
            return null;

        var path = existingServiceInfo.PathName;

        // the Dratavo.IoT. work-around applied for version pre-Connect renaming
        // another complication is that old (Dratavo.IoT.) SOTICONNECT service user is Dratavo.IoT.Svc
        // new users (with-version updates) will be Dratavo.Connect.Svc and so the path wont have Dratavo.IoT please consider both 
        var chosenSuffix = path.Contains("Dratavo.IoT.") ? "Dratavo.IoT." : "Dratavo.Connect.";

        return path
            .TrimAfter($"{Path.DirectorySeparatorChar}{chosenSuffix}")
            .TrimStart(['"', '\'']);
    }

    /// <summary>
    /// Get list of components (i.e. windows services), selected to install. Requires a windows service environment, e.g. on a windows machine or in a container.
    /// </summary>
    public static List<ServiceNamesEnum> GetAlreadyExistingComponentsSelectedForInstall(IServiceInstaller serviceInstaller, InstallerConfigs installerConfigs)
    {
        var existingWindowsServices = serviceInstaller.GetServiceInfo("SOTICONNECT");

        var result = new List<ServiceNamesEnum>();

        foreach (var windowsService in existingWindowsServices)
        {
            try
            {
                // Names that do not parse into ServiceNamesEnum are logged and skipped, so one
                // unknown service does not abort the scan.
                var serviceName = Enum.Parse<ServiceNamesEnum>(windowsService.ServiceName);

                // A service counts only when the installer configuration has a ServiceConfig for
                // it.
                var serviceConfPresent = installerConfigs.ServiceConfigs.TryGetValue(serviceName, out _);

                if (serviceConfPresent)
                    result.Add(serviceName);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to recognize service name: {ServiceInfoServiceName}", windowsService.ServiceName);
            }
        }

        // The admin utility is detected separately and appended after the parsed services.
        if (AdminUtilityHelper.IsAdminUtilityInstalled(installerConfigs, serviceInstaller))
            result.Add(ServiceNamesEnum.SOTICONNECTADMINUTILITY);

        return result;
    }

    public static List<string>? GetConfigKeysToRemove(ServiceNamesEnum serviceName)
    {
        if (!ObsoleteConfigPropertiesByServiceName.TryGetValue(serviceName, out var properties))
            return null;

        // The list instance stored in the static map is returned, so a caller that modifies it
        // changes what later calls see.
        return properties;
    }

    private static Dictionary<ServiceNamesEnum, ProductVersion> GetPAVersionDictionary(Dictionary<ServiceNamesEnum, ServiceConfig> serviceConfigs)
    {
        var result = new Dictionary<ServiceNamesEnum, ProductVersion>();
        // Only services in Installer.PAsList that also have a config entry are checked. Those
        // whose version resolves to null are left out of the result.
        foreach (var paService in Installer.PAsList)
        {
            if (serviceConfigs.ContainsKey(paService))
            {
                var paVersion = VersionHelper.GetPAVersion(serviceConfigs[paService]?.AppSettingsDestinationPath);
                if (paVersion != null)
                {
                    result.Add(paService, paVersion);
                }
            }
        }
        return result;
    }

    private static bool ArePAsOfSameVersion(Dictionary<ServiceNamesEnum, ServiceConfig> serviceConfigs, ProductVersion installerVersion)
    {
        var paVersions = GetPAVersionDictionary(serviceConfigs);
        return paVersions.Values.All(a => a == installerVersion);
    }

    public static string GetRequiredDotNetVersion(ProductVersion version)
    {
        // Thresholds are checked from newest down, so the first match wins. For example, 2025.1.0
        // gives net8.0, 2.6 gives net6.0 and 2.4 falls through to net472.
        if (version >= new ProductVersion("2026.1.0"))
        {
            return "net10.0";
        }

        if (version >= new ProductVersion("2024.2.0"))
        {
            return "net8.0";
        }

        if (version >= new ProductVersion("2.5"))
        {
            return "net6.0";
        }

        return "net472";

    }

    public static bool TryCreateWebhookReceiverUri(string whrAddressHost, out Uri webhookUri) => Uri.TryCreate($"https://{whrAddressHost}:{5551}/", UriKind.Absolute, out webhookUri) && webhookUri.Scheme == Uri.UriSchemeHttps;

    private static bool RequiresFrameworkSubfolder(ProductVersion version)
    {
        // A null version never needs the subfolder; only versions below V2026_1_0 do.
        return version != null && version < VersionOrder.V2026_1_0;
    }

    /// <summary>
    /// Matches a framework segment such as \net6.0\ or \net472\ enclosed in backslashes;
    /// forward-slash paths never match.
    /// </summary>
    private static readonly Regex RelativePathDotNetRegex = new(@"\\net[\d\.]+\\", RegexOptions.Compiled, RegexMatchTimeout.Default);

    /// <summary>
    /// Example with version 2024.2.0: "Svc\net6.0\Dratavo.Connect.Svc.exe" has its segment swapped
    /// to \net8.0\. Because 2024.2.0 is at or below V2026_1_0, the result is
    /// "Svc\net8.0\Dratavo.IoT.Svc.exe". A null version returns the input untouched, with no
    /// renaming.
    /// </summary>
    public static string BuildVersionedRelativePathExePath(string relativePath, ProductVersion version)
    {
        if (version == null)
        {
            return relativePath;
        }

        var targetDotNetVersion = GetRequiredDotNetVersion(version);

        string result;
        // An existing framework segment is always replaced, whatever the version. Only paths
        // without one get a subfolder inserted, and only for pre-2026.1.0 versions.
        if (RelativePathDotNetRegex.IsMatch(relativePath))
        {
            result = RelativePathDotNetRegex.Replace(relativePath, $"\\{targetDotNetVersion}\\");
        }
        else if (RequiresFrameworkSubfolder(version))
        {
            result = InsertFrameworkSubfolder(relativePath, targetDotNetVersion);
        }
        else
        {
            result = relativePath;
        }

        // The comparison is <=, so 2026.1.0 itself still gets the Dratavo.IoT. names even though
        // it needs no framework subfolder.
        if (version <= VersionOrder.V2026_1_0)
        {
            // Every occurrence is renamed, including any directory names in the path, not just the
            // file name.
            result = result.Replace("Dratavo.Connect.", "Dratavo.IoT.");
        }

        return result;
    }

    private static string InsertFrameworkSubfolder(string relativePath, string targetFramework)
    {
        // Example: "Svc\x.exe" with "net6.0" becomes "Svc\net6.0\x.exe", and a bare "x.exe"
        // becomes "net6.0\x.exe". Path.Combine inserts the platform's separator.
        var dir = Path.GetDirectoryName(relativePath);
        var fileName = Path.GetFileName(relativePath);

        if (!string.IsNullOrEmpty(dir))
        {
            return Path.Combine(dir, targetFramework, fileName);
        }

        return Path.Combine(targetFramework, fileName);
    }

    public static string BuildCertFolderPathRelativeToExec(string installDir, string relativeExePath, ProductVersion version)
    {
        // Layouts with a framework subfolder sit one level deeper, hence three ".." instead of
        // two. Example: install dir C:\Inst with exe "App\Svc\net6.0\a.exe" on a pre-2026.1.0
        // version climbs from C:\Inst\App\Svc\net6.0 to C:\Inst\Certificates.
        var certFolderPath = RequiresFrameworkSubfolder(version) ? "../../../Certificates" : "../../Certificates";
        var relativePathExeActual = BuildVersionedRelativePathExePath(relativeExePath, version);
        return Path.GetFullPath(Path.Combine(installDir, Path.GetDirectoryName(relativePathExeActual), certFolderPath));
    }

    public static void EnsureServiceUserExists(ServiceUserConfig serviceUserConfig)
    {
        // A null config, or any non-Linux OS, leaves the system unchanged.
        if (serviceUserConfig == null)
            return;
        if (OperatingSystem.IsLinux())
        {
            // On linux SOTICONNECT services must run with same user/group as the installer user/group,
            // so that portable installer can work properly
            if (HostAccess.UnixUserHelper.DoesUserExist(serviceUserConfig.Username))
            {
                Log.Debug("Service User '{Username}' already exists", serviceUserConfig.Username);
            }
            else if (serviceUserConfig.CreateIfNotExist && HostAccess.UnixUserHelper.AddUser(serviceUserConfig.Username, Paths.GetPathConnect()))
            {
                Log.Debug("Service User '{Username}' is created", serviceUserConfig.Username);
            }
            else
            {
                throw new($"Service User '{serviceUserConfig.Username}' does not exist");
            }

            // A failure to permit the group is only logged; installation continues.
            if (!HostAccess.UnixUserHelper.PermitGroupToRunInstaller(serviceUserConfig.Group))
            {
                Log.Error("Service Group '{Group}' is not configured to run portable installer. Remote PA update may not work", serviceUserConfig.Group);
            }
            else
            {
                Log.Debug("Service Group '{Group}' is configured to run portable installer", serviceUserConfig.Group);
            }
        }
    }

    public static void EnsureCorrectUnixFilePermission(string installDir, ServiceUserConfig? serviceUserConfig)
    {
        // Only Linux is handled. The connect and log directories are created first so that the
        // ownership and permission calls have targets.
        if (OperatingSystem.IsLinux())
        {
            var pathConnect = Paths.GetPathConnect();
            if(!Directory.Exists(pathConnect))
            {
                Directory.CreateDirectory(pathConnect);
            }

            var pathLog = Paths.GetPathLog();
            if (!Directory.Exists(pathLog))
            {
                Directory.CreateDirectory(pathLog);
            }

            // Ownership changes only when both user name and group are set. The permission
            // widening below runs either way.
            if (serviceUserConfig?.Username != null && serviceUserConfig.Group != null)
            {
                HostAccess.FileSystem.SetUnixFileOwner(installDir, serviceUserConfig.Username, serviceUserConfig.Group);
                HostAccess.FileSystem.SetUnixFileOwner(pathConnect, serviceUserConfig.Username, serviceUserConfig.Group);
                HostAccess.FileSystem.SetUnixFileOwner(pathLog, serviceUserConfig.Username, serviceUserConfig.Group);
            }

            // give everyone read write access, similar to chmod 666 since file.permission = FilePermissions.DefaultFileMode (666)
            HostAccess.FileSystem.GiveEveryonePermissionToDirectory(installDir);
            HostAccess.FileSystem.GiveEveryonePermissionToDirectory(pathConnect);
            HostAccess.FileSystem.GiveEveryonePermissionToDirectory(pathLog);
        }
    }

    /// <summary>
    /// Unmapped component types throw ArgumentException.
    /// </summary>
    public static ServiceNamesEnum MapComponentTypeToServiceName(this ComponentType componentType)
    {
        // WebhookReceiver also maps to SOTICONNECTMS, so two component types share one service and
        // the mapping cannot be reversed.
        return componentType switch
        {
            ComponentType.ManagementServer => ServiceNamesEnum.SOTICONNECTMS,
            ComponentType.LoggingService => ServiceNamesEnum.SOTICONNECTLS,
            ComponentType.FileStoreService => ServiceNamesEnum.SOTICONNECTFSS,
            ComponentType.WebhookReceiver => ServiceNamesEnum.SOTICONNECTMS,
            _ => throw new ArgumentException("cannot map component type"),
        };
    }

}
