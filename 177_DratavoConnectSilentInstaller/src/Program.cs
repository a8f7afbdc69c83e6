/*
 * Runs a non-interactive install, update, backup or restore, or one-off maintenance commands, all
 * controlled by a config file and command-line arguments. Main sets up logging, logs the help text
 * with secrets masked, builds the service container and requires elevated rights. It then loads
 * the payload assembly, reads the config file into the static installerConfigs, creates the static
 * installerEncryptor and lays the argument overrides over the file values. A recognized command
 * (help, admin upsert, API client upsert, adapter rename) ends the run with its error code.
 * Otherwise prerequisites and settings are validated and the shared Installer runs with every
 * prompt auto-confirmed.
 */
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;


using Microsoft.Extensions.DependencyInjection;

using Serilog;

using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Configuration;
using Dratavo.Connect.Installer.Common.Services;
using Dratavo.Connect.Installer.Common.Services.Cloning;
using Dratavo.Connect.Installer.Common.UserInteraction;
using Dratavo.Connect.Installer.Common.Validation;

namespace Dratavo.Connect.SilentInstaller
{
    internal class Program
    {
        /// <summary>
        /// Static field initializers run inside the static constructor, so GetCurrentMethod here
        /// returns that constructor and its DeclaringType is Program, which gives the logger its
        /// context type.
        /// </summary>
        private static ILogger Log = new LazyLogger(MethodInfo.GetCurrentMethod().DeclaringType!);

        /// <summary>
        /// An argument that starts with either prefix is an option. A first argument without one is
        /// taken as a payload path in VerifyEmbeddedResources.
        /// </summary>
        private static readonly string[] CommandLineOptPrefixes = ["-", "/"];

        /// <summary>
        /// Upper bound on the length of both the client id and the client secret accepted by the
        /// -newapiclient command.
        /// </summary>
        private const int ClientIdSecretMaxLength = 100;

        /// <summary>
        /// Assigned by ReadConfigsFromFile before anything else reads it. Every later helper,
        /// override and command reads or mutates this one shared instance, so it must be created
        /// first.
        /// </summary>
        private static InstallerConfigs installerConfigs = null!;

        /// <summary>
        /// Assigned in Main after the config is read and before commands run. The -newapiclient
        /// command loads the installed service's keys into it before upserting the client.
        /// </summary>
        private static InstallerEncryptor installerEncryptor = null!;

        static async Task<int> Main(string[] args)
        {
            // Makes relative paths resolve against the executable's folder rather than the
            // caller's working directory. This covers the logging JSON file and the default
            // payload name passed to Path.GetFullPath.
            System.IO.Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            SerilogHelper.ConfigureFromStandaloneJsonFile("serilog.SilentInstaller.json");

            // Runs before OutputHelpAndInfo, so the banner and the masked argument list also reach
            // the extra portable-install log file when one is configured.
            ConfigureBackupLogFileIfPortableInstall(args);

            // The help text is logged on every launch. The -help flag only stops the run later,
            // when ExecuteCommandLineCommand returns true.
            OutputHelpAndInfo(args);

            var services = new ServiceCollection().ConfigureSilentInstallerDependencies().BuildServiceProvider();

            // Nothing in Main catches this exception, so the process ends unhandled before any
            // config is read or anything is installed.
            if (!services.GetService<ICurrentIdentityService>()!.IsPrivileged())
            {
                throw new Exception(OperatingSystem.IsWindows()
                    ? "Please run as Administrator"
                    : "Please run as root or user with sudo priviledge");
            }

            // The payload resources are loaded first because they are attached to the config
            // object before its file is parsed.
            ReadConfigsFromFile(VerifyEmbeddedResources(args));

            installerEncryptor = new InstallerEncryptor();

            // Overrides are applied before commands run, so database settings passed on the
            // command line also reach -newadmin, -newapiclient and -renamepa.
            ApplyCommandLineOverrides(args);

            // When a command is found, the run ends here. The .NET check, validation and the full
            // installer are skipped.
            if (ExecuteCommandLineCommand(args, out var commandLineErrorCode))
            {
                Log.Information("Command finished with code {ErrorCode}.", (int)commandLineErrorCode);
                // The command's error code becomes the process exit code. For -help this is the
                // None code.
                return (int)commandLineErrorCode;
            }

            if (!DotNetHelper.IsLatestDotNetInstalled(out var requiredDotnetVersion))
            {
                Log.Error(".NET {DotnetVersion} Runtime and ASP.NET Core Runtime is not installed, please install and retry", requiredDotnetVersion);
                throw new Exception($".NET {requiredDotnetVersion} Runtime and ASP.NET Core Runtime {requiredDotnetVersion} is not installed, please install and retry");
            }

            // Full installs need these tools closed. If closing them fails, the run stops with a
            // message asking the user to close them and restart.
            if (!ProcessManagement.TryCloseWindowsAdminUtils())
            {
                Log.Error("Windows Administrative utils closing failed");
                throw new Exception("Windows Administrative utils (Task Manager, Services, Event Viewer) closing failed. Please close manually and restart the installer");
            }

            // Validation runs after all overrides, so values given on the command line (password,
            // paths, certificate settings) are the ones checked.
            ValidateInitialUserPassword(services);
            services.GetService<SilentInstallationPathValidation>()!.ValidateInstallationPath(installerConfigs);
            VerifyCertificates();

            // Only the backup and restore modes produce a package. For every other setup mode it
            // stays null when handed to the Installer.
            ClonePackage? clonePackage = null;

            switch (installerConfigs.SetupMethod)
            {
                case InstallMode.CreateBackup:
                case InstallMode.UpdateBackup:
                    clonePackage = await services.GetService<CloneConfigurationValidation>()!.ValidateForBackupAsync(installerConfigs);
                    break;

                case InstallMode.RestoreBackup:
                    clonePackage = await services.GetService<CloneConfigurationValidation>()!.ValidateForRestoreAsync(installerConfigs);
                    break;
            }

            // Every prompt, whatever its type or message, is answered with GoAhead, so the run
            // never waits for input.
            var userInteractor = new UserInteractor((type, message) => UserInteractionResult.GoAhead); // Auto-confirm "yes" for the backup confirmation

            await new Dratavo.Connect.Installer.Common.Installer(installerConfigs, installerEncryptor, services, userInteractor, clonePackage).GoAsync().ConfigureAwait(false);

            return 0;
        }

        /// <summary>
        /// Looks only at the first -updateSingleComponent= argument, matched case-insensitively.
        /// The component name is used as given in the file name and is only checked later by
        /// SetSingleComponentUpdate. Example: -updateSingleComponent=soticonnectms adds a sink
        /// writing PortableInstaller_soticonnectms.log in the log folder.
        /// </summary>
        private static void ConfigureBackupLogFileIfPortableInstall(string[] args)
        {
            foreach (var arg in args)
            {
                var componentName = GetCommandLineOverrideValue(arg, "-updateSingleComponent=");
                if (componentName != null)
                {
                    string backupLogFilePath = Path.Combine(Dratavo.Connect.Common.LocalSettings.Paths.GetPathLog(), $"PortableInstaller_{componentName}.log");

                    try
                    {
                        SerilogHelper.ConfigureWithAdditionalFileSink("serilog.SilentInstaller.json", backupLogFilePath);
                    }
                    catch (Exception ex)
                    {
                        // A failure to add the extra file sink is logged but not rethrown, so the
                        // install continues with the standard logging setup.
                        Log.Error(ex, "Failed to configure backup log file at {BackupLogFilePath}", backupLogFilePath);
                    }

                    break;
                }
            }
        }

        private static void OutputHelpAndInfo(string[] args)
        {
            Log.Information("--------- Installer Silent Launched");
            Log.Information("Runtime: {Runtime}", RuntimeInformation.RuntimeIdentifier);
            Log.Information("OS: {OS}", RuntimeInformation.OSDescription);
            Log.Information("");
            Log.Information("Modify InstallerConfig.xml file to control installation options or use the override flags below.");
            Log.Information("Available command line options that override the config file:");
            Log.Information("   -databaseIntegratedSecurity :: set to use SQL Integrated Security. Other database overrides below will be ignored");
            Log.Information("   -databaseHost=xxxxx :: hostname to connect to SQL server");
            Log.Information("   -databaseUser=xxxxx :: username to connect to SQL server");
            Log.Information("   -databasePassword=xxxxx :: password to connect to SQL server");
            Log.Information("");
            Log.Information("   -userPassword=xxxxx :: password for the initial Administator user");
            Log.Information("");
            Log.Information("   -msConfigOverride-aaaaa.bbbbb=xxxxx :: any management service config parameter with json path 'aaaaa.bbbbb'");
            Log.Information("");
            Log.Information("Available command line usage:");
            Log.Information("1. Create new or update credentials of an Admin user:");
            Log.Information("   -databaseHost=xxxxx -databaseUser=xxxxx -databasePassword=xxxxx -newadmin <username> <password>");
            Log.Information("2. Create new or update credentials of an Api client:");
            Log.Information("   -databaseHost=xxxxx -databaseUser=xxxxx -databasePassword=xxxxx -newapiclient <clientId> <clientSecret>");
            Log.Information("3. Rename Protocol Adapter (execute where PA is installed):");
            Log.Information("   -renamepa <REST | SNMP | ONVIF | MQTT | MQTTRPC> <newName> -restart");
            Log.Information("4. Install/Update/Uninstall Connect:");
            Log.Information("   Just launch the Installer");
            Log.Information("5. Change any parameter inside the management service configuration file, specified by a json path.");
            Log.Information("   Example: update json parameter 'aaaaa':{{'bbbbb':{{'ccccc':xxxxx}}}}");
            Log.Information("   -msConfigOverride-aaaaa.bbbbb.ccccc=xxxxx");
            Log.Information("6. Skip any connection to db during uninstallation:");
            Log.Information("   -skipDbConnectionOnUninstall");
            Log.Information("7. Force delete all dbs on fresh installation:");
            Log.Information("   -forceDeleteDbOnInstall");
            Log.Information("8. Display this help message:");
            Log.Information("   -help");
            Log.Information("");

            // Build a sensitive-safe log message: mask all arguments that may contain sensitive data
            string[] argPrefixesToNotLog = ["-rootCertificatePassword=", "-databasePassword=", "-userPassword="];

            // Commands whose second following argument is a password or secret
            string[] commandsWithSecretAsSecondValue = ["-newadmin", "/newadmin", "-newapiclient", "/newapiclient"];

            // Each argument is masked by position or by content before being logged. Example: for
            // "-newadmin bob secret", index 2 follows "-newadmin" by two, so "secret" becomes
            // "*****". Matching against the command names is exact and case-sensitive. The id or
            // username right after the command is logged as is.
            var safeArgs = args.Select((arg, index) =>
            {
                if (index >= 2 && commandsWithSecretAsSecondValue.Contains(args[index - 2]))
                {
                    return "*****";
                }

                // Replace arguments that should not be logged with masked version
                var argPrefixToNotLog = argPrefixesToNotLog
                    .FirstOrDefault(notLogPrefix => arg.Contains(notLogPrefix, StringComparison.OrdinalIgnoreCase));

                if (argPrefixToNotLog != null)
                {
                    return argPrefixToNotLog + "*****";
                }

                return arg;
            });

            Log.Information("{ArgsLength} Args passed in: {Join}", args.Length, string.Join(" ", safeArgs));
        }

        /// <summary>
        /// Replaces installerConfigs with a fresh instance and sets its EmbeddedResources before
        /// InitializeFromConfigFile runs. Any failure is logged and rethrown to Main unchanged.
        /// </summary>
        private static void ReadConfigsFromFile(EmbeddedResourceManager embeddedResources)
        {
            try
            {
                installerConfigs = new InstallerConfigs();
                installerConfigs.EmbeddedResources = embeddedResources;
                installerConfigs.InitializeFromConfigFile();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "problem reading configuration file");
                throw;
            }
        }

        /// <summary>
        /// Chooses which assembly supplies the payload. By default it is the named assembly in the
        /// working directory. A first argument without an option prefix replaces that path.
        /// Example: "custom.dll -databaseHost=x" makes it the full path of custom.dll.
        /// </summary>
        private static EmbeddedResourceManager VerifyEmbeddedResources(string[] args)
        {
            // first check to see if we should use a different payload (filename begins without forward slash and exists in local directory)
            string nameOfAssemblyWithPayload = Path.GetFullPath("DRATAVO Connect Installer.dll");
            if ((args.Length >= 1) && CommandLineOptPrefixes.All(x => !args[0].StartsWith(x)))
            {
                nameOfAssemblyWithPayload = Path.GetFullPath(args[0]);

                Log.Warning("Attempting to use custom payload from file {AssemblyWithPayload}", nameOfAssemblyWithPayload);
            }

            bool loadedSuccessfully;
            var embeddedResourceManager = new EmbeddedResourceManager();
            // If the chosen file is missing, whether default or custom, the code falls back to the
            // resources of the running entry assembly without raising an error.
            if (File.Exists(nameOfAssemblyWithPayload))
            {
                Log.Debug("will use payload inside {AssemblyWithPayload}", nameOfAssemblyWithPayload);
                Log.Debug("file exists: {Exists}", File.Exists(nameOfAssemblyWithPayload));
                loadedSuccessfully = embeddedResourceManager.TryLoadAssemblyFromFile(nameOfAssemblyWithPayload);
            }
            else
            {
                // Only the file name of the entry assembly is kept; it is used in the log and the
                // failure message.
                nameOfAssemblyWithPayload = Path.GetFileName(Assembly.GetEntryAssembly()?.Location);
                Log.Debug("will use internal payload inside {AssemblyWithPayload}", nameOfAssemblyWithPayload);
                loadedSuccessfully = embeddedResourceManager.TryLoadEntryAssembly();
            }

            // A load that fails from either source stops the run, because the config and installer
            // both rely on these resources.
            if (!loadedSuccessfully)
            {
                var msg = "Could not find useable payload within " + nameOfAssemblyWithPayload;
                Log.Error("{Error}", msg);
                throw new Exception(msg);
            }

            var buildInfo = embeddedResourceManager.BuildInfo;
            Log.Debug("Build Info: {BuildInfoRawString}", buildInfo.RawString);

            return embeddedResourceManager;
        }

        /// <summary>
        /// Checks the root certificate settings first. File store certificates are checked only
        /// when that service is set to install. HTTP certificate files are then checked for every
        /// other service config, whatever its Install flag.
        /// </summary>
        private static void VerifyCertificates()
        {
            SilentCertificatesValidation.ValidateRootCertificate(
                rootCertMode: installerConfigs.RootCertMode,
                rootCertificateFilePath: installerConfigs.RootCertificateFilePath,
                rootCertificatePassword: installerConfigs.RootCertificatePassword);

            var certificateServiceConfig = installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS];

            if (certificateServiceConfig.Install)
            {
                SilentCertificatesValidation.ValidateFileStoreCertificates(certificateServiceConfig.CertificatesToImport);
            }

            SilentCertificatesValidation.ValidateServerHttpCertificateFiles(installerConfigs.ServiceConfigs
                 .Where(kvp => kvp.Key != ServiceNamesEnum.SOTICONNECTFSS)
                 .Select(x => x.Value)
                 .ToList());
        }

        /// <summary>
        /// Lays command-line values over the file config. Each option is searched across all
        /// arguments. Every match is applied in argument order, so the last one wins. Example:
        /// "-databaseHost=a -databaseHost=b" leaves SQLServerHost as "b". Parse failures from
        /// bool.Parse or int.Parse are not caught and end the run.
        /// </summary>
        private static void ApplyCommandLineOverrides(string[] args)
        {
            // Helper function to apply argument override for a specific command line regardless if it happens multiple times. Example:
            // -override=123 -override=5 -override=654
            // If possible to not apply any override due to wrong syntax it is advised to throw an exception.
            bool ApplyOverrideValue(string overrideSyntax, Action<string> applyOverride)
            {
                var isOverrideApplied = false;

                foreach (var arg in args)
                {
                    var argValue = GetCommandLineOverrideValue(arg, overrideSyntax);
                    if (argValue != null)
                    {
                        applyOverride(argValue);
                        isOverrideApplied = true;
                    }
                }

                return isOverrideApplied;
            }

            // This option has no "=". Any argument starting with the flag counts, and its
            // remaining text is ignored. When it is present, the host, user and password overrides
            // are skipped entirely.
            if (!ApplyOverrideValue("-databaseIntegratedSecurity", val => installerConfigs.SQLIntegratedSecurity = true))
            {
                ApplyOverrideValue("-databaseHost=", val => installerConfigs.SQLServerHost = val);
                ApplyOverrideValue("-databaseUser=", val => installerConfigs.SQLUsername = val);
                ApplyOverrideValue("-databasePassword=", val => installerConfigs.SQLPassword = val);
            }

            ApplyOverrideValue("-userPassword=", val => installerConfigs.InitialUserPassword = val);
            ApplyOverrideValue("-isPortableInstallation=", val => installerConfigs.IsPortableInstall = bool.Parse(val));
            ApplyOverrideValue("-rootCertificateFilePath=", val => installerConfigs.RootCertificateFilePath = val);
            ApplyOverrideValue("-rootCertificatePassword=", val => installerConfigs.RootCertificatePassword = val);

            // Config params configuration- override any parameter in management service configuration file, specified by a json path.
            // Example: update json parameter 'aaaaa':{{'bbbbb':{{'ccccc':xxxxx}}}}
            // -msConfigOverride-aaaaa.bbbbb.ccccc=xxxxx
            ApplyOverrideValue("-msConfigOverride-", val => SetComponentConfigOverride(ServiceNamesEnum.SOTICONNECTMS, val));

            // Example: -updateSingleComponent=ManagementService
            ApplyOverrideValue("-updateSingleComponent=", val => SetSingleComponentUpdate(val));

            // Detect if the arguments contains the startup delay seconds. To delay the startup of Management Server after installation to avoid interruption during EF migration.
            // Example: -startupDelaySeconds=60
            ApplyOverrideValue("-startupDelaySeconds=", val => installerConfigs.StartupDelaySeconds = int.Parse(val));

            // The flag is matched the same way, and its value text is ignored. Matching it only
            // sets SQLDeleteOnUninstall to false.
            ApplyOverrideValue("-skipDbConnectionOnUninstall", val => installerConfigs.SQLDeleteOnUninstall = false);

            // Force delete db before installation during fresh install.
            ApplyOverrideValue("-forceDeleteDbOnInstall", val => installerConfigs.ForceDeleteDbOnInstall = true);

            // Detect if the arguments contains PA configuration overrides.
            ApplyOverrideValue("-paConnectToMsIp=", val => installerConfigs.ServiceConfigs[installerConfigs.SingleUpdateComponentName].ConfigOverrides["pa_connectTo_ms_ip"] = val);
            // Together with the line above and the lines below, these write into the config of the
            // component named by SingleUpdateComponentName, not a fixed service. They take effect
            // on whichever component -updateSingleComponent= selected.
            ApplyOverrideValue("-paConnectToMsPort=", val => installerConfigs.ServiceConfigs[installerConfigs.SingleUpdateComponentName].ConfigOverrides["pa_connectTo_ms_port"] = val);
            ApplyOverrideValue("-logServiceIp=", val => installerConfigs.ServiceConfigs[installerConfigs.SingleUpdateComponentName].LogServiceIp = val);
            ApplyOverrideValue("-logServicePort=", val => installerConfigs.ServiceConfigs[installerConfigs.SingleUpdateComponentName].LogServicePort = val);
            ApplyOverrideValue("-whrUrl=", val => installerConfigs.ServiceConfigs[installerConfigs.SingleUpdateComponentName].ConfigOverrides["whr_url"] = val);
        }

        /// <summary>
        /// Switches the run to a portable update of a single component. It forces UpdateVersion
        /// mode, a portable install and reuse of the root certificate from the database. Install is
        /// then true only for the parsed component. The name is parsed ignoring case, so
        /// "soticonnectms" selects SOTICONNECTMS.
        /// </summary>
        private static void SetSingleComponentUpdate(string component)
        {
            try
            {
                installerConfigs.SetupMethod = InstallMode.UpdateVersion;
                installerConfigs.IsPortableInstall = true;
                installerConfigs.RootCertMode = RootCertificateMode.UseExistingInDb;
                var serviceName = (ServiceNamesEnum)Enum.Parse(typeof(ServiceNamesEnum), component, true);
                installerConfigs.SingleUpdateComponentName = serviceName;
                foreach (var name in installerConfigs.ServiceConfigs.Keys)
                {
                    installerConfigs.ServiceConfigs[name].Install = (name == serviceName);
                }
            }
            catch (ArgumentException)
            {
                // Enum.Parse throws ArgumentException for a name it cannot match. The mode flags
                // set above stay changed, but the rethrow ends the run anyway.
                Log.Error("Unable to parse the component name: {Component} provided as argument", component);
                throw;
            }
        }

        /// <summary>
        /// Parses "path=value" and stores the value under the JSON path for the given service.
        /// Format problems (empty input, no "=" or an empty path or value) are logged and the entry
        /// is skipped without stopping the install. Only unexpected exceptions are rethrown.
        /// </summary>
        private static void SetComponentConfigOverride(ServiceNamesEnum componentId, string overrideInfo)
        {
            try
            {
                if (string.IsNullOrEmpty(overrideInfo))
                {
                    Log.Error("Failed to override config parameter for {ServiceNamesEnum}. Override data is empty", componentId);
                    return;
                }

                var serviceConfig = installerConfigs.ServiceConfigs[componentId];

                // Format of overrideInfo:
                // aaaaa.bbbbb.ccccc=xxxxx
                // where
                // "aaaaa.bbbbb.ccccc" is json parameter path in management service configuration file
                // "xxxxx" is a new value of this parameter.

                var indexOfEqSymbol = overrideInfo.IndexOf("=");
                // An index of 0 means the text starts with "=", so the path would be empty. An
                // index of -1 means there is no "=" at all. Both are rejected here.
                if (indexOfEqSymbol <= 0)
                {
                    Log.Error("Failed to override config parameter for {ServiceNamesEnum}. Override data, wrong format, '=' symbol is missed. Override data: {OverrideInfo}", componentId, overrideInfo);
                    return;
                }

                var jsonPath = overrideInfo.Substring(0, indexOfEqSymbol);

                var valueIndex = indexOfEqSymbol + 1;
                // The split is at the first "=" only. Example: "a.b=x=y" gives path "a.b" and
                // value "x=y". "a.b=" gives an empty value, which is rejected below.
                var overrideValue = valueIndex >= overrideInfo.Length ? string.Empty : overrideInfo.Substring(valueIndex);

                if (string.IsNullOrEmpty(jsonPath))
                {
                    Log.Error("Failed to override config parameter for {ServiceNamesEnum}. Json path is empty. Override data: {OverrideInfo}", componentId, overrideInfo);
                    return;
                }

                if (string.IsNullOrEmpty(overrideValue))
                {
                    Log.Error("Failed to override config parameter for {ServiceNamesEnum}. Value is empty. Override data: {OverrideInfo}", componentId, overrideInfo);
                    return;
                }

                // Paths listed as stored in the service's file go to ConfigOverrides. All others
                // go to ConfigInDbOverrides. A repeated path overwrites the earlier value.
                var overridesByComponent = AppConfigHelper.SettingsMsStoresInFile.Contains(jsonPath)
                    ? serviceConfig.ConfigOverrides
                    : serviceConfig.ConfigInDbOverrides;

                overridesByComponent[jsonPath] = overrideValue;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to override config parameter for {ServiceNamesEnum}. Override data: {OverrideInfo}", componentId, overrideInfo);
                throw;
            }
        }

        /// <summary>
        /// Returns the text after the prefix when the argument starts with it, ignoring case.
        /// Otherwise, and for a null argument, it returns null. Example: "-DATABASEHOST=srv" with
        /// "-databaseHost=" gives "srv". A flag given exactly, without "=", gives an empty string,
        /// which still counts as a match.
        /// </summary>
        private static string? GetCommandLineOverrideValue(string? arg, string overrideSyntax)
        {
            if (arg?.StartsWith(overrideSyntax, StringComparison.InvariantCultureIgnoreCase) == true)
            {
                return arg[overrideSyntax.Length..];
            }

            return null;
        }

        /// <summary>
        /// Checks the initial user password only when the management service is selected and the
        /// mode is Install or RestoreBackup. A plain Install where that service already exists is
        /// exempt. A restore is always checked. Failing requirements throw ArgumentException with
        /// the validation message.
        /// </summary>
        private static void ValidateInitialUserPassword(ServiceProvider services)
        {
            if (!installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install)
            {
                return; // no need to check if ManagementService is not installed
            }

            if (installerConfigs.SetupMethod != InstallMode.Install && installerConfigs.SetupMethod != InstallMode.RestoreBackup)
            {
                return; // no need to check if we don't run an Install or Restore
            }

            var alreadyInstalledRequestedComponents = InstallerHelper.GetAlreadyExistingComponentsSelectedForInstall(services.GetService<IServiceInstaller>()!, installerConfigs);

            if (installerConfigs.SetupMethod == InstallMode.Install && alreadyInstalledRequestedComponents.Contains(ServiceNamesEnum.SOTICONNECTMS))
            {
                return; // no need to check if we install and the ManagementService already exists
            }

            if (!PasswordRequirements.ValidatePasswordRequirements(installerConfigs.InitialUserPassword, "initial user", out var validationMessage))
            {
                Log.Error(validationMessage);
                throw new ArgumentException(validationMessage);
            }
        }

        /// <summary>
        /// Scans arguments left to right, comparing whole arguments exactly and case-sensitively.
        /// The first recognized command is executed or rejected, and true is returned. False means
        /// no command was present, and Main goes on to a full install. Apart from the cases set
        /// here, errorCode comes from the InstallerExtras call that handled the command.
        /// </summary>
        private static bool ExecuteCommandLineCommand(string[] args, out InstallerErrorCode errorCode)
        {
            errorCode = InstallerErrorCode.None;

            for (var argIndex = 0; argIndex < args.Length; argIndex++)
            {
                switch (args[argIndex])
                {
                    case "/help":
                    case "-help":
                        // Help was already logged at startup, so this only ends the run with the
                        // None code.
                        return true;
                    case "/newadmin":
                    case "-newadmin":
                        // need at least 2 parameters for the username and password
                        if (argIndex >= args.Length - 2)
                        {
                            Log.Error("Option -newadmin is provided but missing parameter for username or password. Correct syntax is -newadmin <username> <password>.");
                            errorCode = InstallerErrorCode.MissingCommandLineArguments;
                            return true;
                        }

                        var username = args[argIndex + 1];
                        // The bounds check above guarantees both values exist. Example: with 3
                        // arguments and -newadmin at index 0, 0 >= 1 fails, so indexes 1 and 2 are
                        // read. At index 1 the check 1 >= 1 reports missing arguments.
                        var password = args[argIndex + 2];

                        // Only the username is checked for spaces here. The password is passed on
                        // unchanged.
                        if (username.Contains(' '))
                        {
                            Log.Error("Username cannot contain space character.");
                            errorCode = InstallerErrorCode.InvalidUsername;
                            return true;
                        }

                        Log.Information("Create/update Admin user with username {UserName}...", username);

                        InstallerExtras.UpsertAdminUser(installerConfigs, username, password, false, out errorCode);
                        return true;
                    case "/newapiclient":
                    case "-newapiclient":
                        // need at least 2 parameters for the clientId and clientSecret
                        if (argIndex >= args.Length - 2)
                        {
                            Log.Error("Option -newapiclient is provided but missing parameter for clientId or clientSecret. Correct syntax is -newapiclient <clientId> <clientSecret>.");
                            errorCode = InstallerErrorCode.MissingCommandLineArguments;
                            return true;
                        }

                        var clientId = args[argIndex + 1];
                        var clientSecret = args[argIndex + 2];

                        // Rejects ids that are empty, whitespace-only or longer than 100
                        // characters. The same rule applies to the secret below.
                        if (string.IsNullOrWhiteSpace(clientId) || clientId.Length > ClientIdSecretMaxLength)
                        {
                            Log.Error("ClientId cannot be longer than 100 characters or contain space character.");
                            errorCode = InstallerErrorCode.InvalidClientId;
                            return true;
                        }

                        if (string.IsNullOrWhiteSpace(clientSecret) || clientSecret.Length > ClientIdSecretMaxLength)
                        {
                            Log.Error("ClientSecret cannot be longer than 100 characters or contain space character.");
                            errorCode = InstallerErrorCode.InvalidClientSecret;
                            return true;
                        }

                        try
                        {
                            Log.Information("Getting encryption keys from existing ManagementServer installation...");

                            // The client secret has to be handled with the keys of the installed
                            // management service. If they cannot be read, the command fails with
                            // its own error code and no upsert happens.
                            InstallerExtras.UseEncryptionKeysFromInstalledMs(installerConfigs, installerEncryptor);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Failed to get encryption keys from existing ManagementServer installation. Make sure the ManagementServer is installed in this computer.");
                            errorCode = InstallerErrorCode.FailToRetrieveExistingMsEncryptionKeys;
                            return true;
                        }

                        Log.Information("Create/update api client with id '{ClientId}'...", clientId);

                        InstallerExtras.UpsertApiClient(installerConfigs, installerEncryptor, clientId, clientSecret, out errorCode);
                        return true;
                    case "/renamepa":
                    case "-renamepa":
                        if (argIndex >= args.Length - 2)
                        {
                            Log.Error("Option -renamepa is provided but missing parameter for paType or newName. Correct syntax is -renamepa <paType> <newName>.");
                            errorCode = InstallerErrorCode.MissingCommandLineArguments;
                            return true;
                        }

                        var paType = args[argIndex + 1];
                        var newName = args[argIndex + 2];
                        // The optional restart flag counts only as the argument right after the
                        // new name, and only when it is exactly "-restart".
                        var restart = argIndex + 3 < args.Length && args[argIndex + 3] == "-restart";

                        if (string.IsNullOrWhiteSpace(newName))
                        {
                            Log.Error("New protocol adapter name is not provided");
                            errorCode = InstallerErrorCode.MissingCommandLineArguments;
                            return true;
                        }

                        // Unknown adapter types end the command with its error code. Nothing is
                        // logged on this path in this method.
                        if (!InstallerExtras.TryGetProtocolAdapterServiceName(paType, out var paServiceName))
                        {
                            errorCode = InstallerErrorCode.UnknownProtocolAdapterType;
                            return true;
                        }

                        InstallerExtras.RenameProtocolAdapter(installerConfigs, paServiceName, newName, restart, out errorCode);
                        return true;
                }
            }

            return false;
        }
    }
}
