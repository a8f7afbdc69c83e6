/*
 * Builds the file system locations used by the Connect components from a few roots. The data root
 * sits under the machine-wide application data folder. The per-component folder is named after the
 * entry assembly, with its "Dratavo.Iot." prefix removed. The install root is found by climbing
 * four folders up from the entry assembly's directory. Most helpers only combine strings;
 * GetTempFilePath alone creates a file. Helpers that take an optional component fall back to the
 * running executable's own name when it is null or empty.
 */
using System;
using System.IO;
using System.Reflection;

namespace Dratavo.IoT.Common.LocalSettings
{
    public static class Paths
    {
        /// <summary>
        /// Backslash-separated and relative to an install directory; BuildPathWebServerRoot joins
        /// the two.
        /// </summary>
        public const string FrontendRelativePath = @"Dratavo.IoT.ManagementServer.Frontend\dist";

        #region Archive
        /// <summary>
        /// Path.Combine discards the earlier parts when the subfolder name is rooted, so a rooted
        /// argument comes back as is.
        /// </summary>
        public static string GetPathForArchive(string archiveSubFolderName) => Path.Combine(GetPathConnect(), "Archive", archiveSubFolderName);

        #endregion

        #region AppConfig
        public static string GetPathForAppConfigJson(string component) => GetPathForAppConfig(component, "json");
        public static string GetPathForAppConfig(string component) => GetPathForAppConfig(component, "config");
        /// <summary>
        /// Example: component "Foo" with "json" gives
        /// ...\DRATAVO\Connect\Foo\Config\AppSettings.json.
        /// </summary>
        private static string GetPathForAppConfig(string component, string extension) => Path.Combine(GetPathConfigDirectory(component), "AppSettings." + extension);

        /// <summary>
        /// Null or empty uses the running component's folder. So entry assembly "Dratavo.Iot.Foo"
        /// with no argument gives the same directory as passing "Foo". An explicitly passed name is
        /// not prefix-trimmed.
        /// </summary>
        public static string GetPathConfigDirectory(string component = null)
        {
            if (!string.IsNullOrEmpty(component))
            {
                return Path.Combine(GetPathConnect(), component, "Config");
            }
            else
            {
                return Path.Combine(GetPathConnectService(), "Config");
            }
        }

        // The below path is still used by the new style config
        public static string GetOldConfigDirectory(string componentType) => Path.Combine(GetPathConnect(), componentType);
        /// <summary>
        /// Same file that GetPathForAppConfig(componentType) returns for a non-empty component.
        /// </summary>
        public static string GetOldAppConfigPath(string componentType) => Path.Combine(GetPathConnect(), componentType, "Config", "AppSettings.config");

        // These paths are used to make sure new & old style of connect components can read/write to the same config location
        public static string GetOldCertificatesPath(string componentType) => Path.Combine(GetPathConnect(), componentType, "Certificates");
        /// <summary>
        /// These four certificate folders sit directly under the data root and are shared by all
        /// components rather than kept per component.
        /// </summary>
        public static string GetPathXsightCertificate() => Path.Combine(GetPathConnect(), "XsightCertificate");
        public static string GetPathMobiControlCertificate() => Path.Combine(GetPathConnect(), "MobiControlCertificate");
        public static string GetPathRegistryServiceCertificate() => Path.Combine(GetPathConnect(), "RegistryServiceCertificate");
        public static string GetPathRegistryServiceTestCertificate() => Path.Combine(GetPathConnect(), "RegistryServiceTestCertificate");

        public static string GetCertificateDirectoryPath(string component = null)
        {
            if (!string.IsNullOrEmpty(component))
            {
                return Path.Combine(GetPathConnect(), component, "Certificates");
            }
            else
            {
                return Path.Combine(GetPathConnectService(), "Certificates");
            }
        }

        /// <summary>
        /// componentName is used as given, without prefix trimming, unlike the overload below.
        /// </summary>
        public static string GetCertificateFilePath(string componentName, string fileName) => Path.Combine(GetCertificateDirectoryPath(componentName), fileName);
        /// <summary>
        /// The component name comes from the entry assembly, with the "Dratavo.Iot." prefix
        /// removed.
        /// </summary>
        public static string GetCertificateFilePath(string fileName) => Path.Combine(GetCertificateDirectoryPath(GetNameFromAssembly()), fileName);
        #endregion

        #region Device Metadata
        public static string GetPathDtdZipDirectory() => Path.Combine(GetPathConnect(), "DeviceTypeDefinitions");
        public static string GetPathDtdZipFile(string fileName) => Path.Combine(GetPathConnect(), "DeviceTypeDefinitions", fileName);
        /// <summary>
        /// Each session id gets its own extraction folder beside the zip files, and all the content
        /// folders below are built on it.
        /// </summary>
        public static string GetPathDtdExtract(string sessionId) => Path.Combine(GetPathDtdZipDirectory(), sessionId);
        public static string GetPathSemanticModels(string sessionId) => Path.Combine(GetPathDtdExtract(sessionId), "SemanticModels");
        public static string GetPathProtocolDefinition(string sessionId) => Path.Combine(GetPathDtdExtract(sessionId), "ProtocolDefinitions");
        public static string GetPathCanvases(string sessionId) => Path.Combine(GetPathDtdExtract(sessionId), "Canvases");
        public static string GetPathCertifiedDevices(string sessionId) => Path.Combine(GetPathDtdExtract(sessionId), "CertifiedDevices");
        public static string GetPathDeviceImages(string sessionId) => Path.Combine(GetPathDtdExtract(sessionId), "DeviceImages");
        public static string GetPathDeviceViews(string sessionId) => Path.Combine(GetPathDtdExtract(sessionId), "DeviceViews");
        public static string GetPathPropertyRendererDefinitions(string sessionId) => Path.Combine(GetPathDtdExtract(sessionId), "PropertyRendererDefinitions");
        public static string GetPathTranslations(string sessionId) => Path.Combine(GetPathDtdExtract(sessionId), "Translations");
        public static string GetPathConverters(string sessionId) => Path.Combine(GetPathDtdExtract(sessionId), "SemanticConverters");
        public static string GetPathInterpreters(string sessionId) => Path.Combine(GetPathDtdExtract(sessionId), "SemanticInterpreters");
        #endregion

        #region  Logs & FileStore
        public static string GetPathLog() => Path.Combine(GetPathConnect(), "Logs");
        public static string GetPathFileStoreFilesDefault() => Path.Combine(GetPathConnect(), "FileStore");
        #endregion

        #region Connect Base config (Settings) (DEPRECATED)
        /// <summary>
        /// Example: for entry assembly Dratavo.Iot.Foo this gives ...\Connect\Foo\Settings.
        /// </summary>
        public static string GetPathSettings() => GetPathSettingsForConnectService();
        #endregion

        #region Connect ServiceBase config (Settings) (DEPRECATED)
        /// <summary>
        /// A given subfolder name is also stripped of the prefix, since it passes through
        /// GetPathConnectService.
        /// </summary>
        public static string GetPathSettingsForConnectService(string componentSettingSubFolder = null) => Path.Combine(GetPathConnectService(componentSettingSubFolder), "Settings");
        #endregion

        #region EULA (Base)
        /// <summary>
        /// Lies under the install tree, not the data root.
        /// </summary>
        public static string GetPathEndUserLicenseAgreement() => Path.Combine(GetProgramFilePathConnectService(), "EndUserLicenseAgreement");
        #endregion

        #region Log Buffer
        public static string GetPathLogBuffer() => Path.Combine(GetPathConnectService(), "LogBuffer");
        public static string GetFileLogBuffer() => Path.Combine(GetPathLogBuffer(), "LogBuffer.bin");
        #endregion

        #region Paths for Connect
        /// <summary>
        /// Gives %ProgramData%\DRATAVO\Connect on Windows. Every data path in this class is built
        /// from it, so changing it moves all stored state.
        /// </summary>
        public static string GetPathConnect() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DRATAVO","Connect");

        public static string GetProgramFilePathConnect()
        {
            var location = Assembly.GetEntryAssembly();
            // Four parent steps from the entry assembly's folder: C:\Install\A\B\C\D\app.dll
            // yields C:\Install once GetFullPath resolves the ".." segments.
            var path = Path.Combine(Path.GetDirectoryName(location.Location), "..", "..", "..", "..");
            return Path.GetFullPath(path);
        }

        public static string GetSimulatorsStatePath() => Path.Combine(GetPathConnect(), "SimulatorsStates");
        #endregion

        #region Generic Path Helper Functions
        /// <summary>
        /// Extension method. A relative path is placed under the data root, so "Logs" becomes
        /// ...\DRATAVO\Connect\Logs; a rooted path comes back unchanged.
        /// </summary>
        public static string AddConnectRootIfMisssing(this String path)
        {
            return Path.IsPathRooted(path) ? path : Path.Combine(GetPathConnect(), path);
        }

        public static string GetPathForPortableInstaller() => Path.Combine(GetPathConnectService(), "PortableInstaller");

        #endregion

        #region paths related to service component;
        public static string GetNameFromAssembly()
        {
            var assmblyName = Assembly.GetEntryAssembly().GetName().Name;
            return TrimDratavoIotPrefix(assmblyName);
        }

        /// <summary>
        /// Works on any executable path. For example, C:\bin\Dratavo.IoT.Foo.exe gives "Foo",
        /// because the prefix match ignores case.
        /// </summary>
        public static string GetNameFromExecPath(string path)
        {
            var processName = Path.GetFileNameWithoutExtension(path);
            return TrimDratavoIotPrefix(processName);
        }

        private static string GetPathConnectService(string componentSettingSubFolder = null)
        {
            // Only null falls back to the entry assembly name. An empty string stays empty, so the
            // result is the data root itself.
            var componentSettingSubFolder2 = componentSettingSubFolder ?? Assembly.GetEntryAssembly().GetName().Name;
            componentSettingSubFolder2 = TrimDratavoIotPrefix(componentSettingSubFolder2);
            return Path.Combine(GetPathConnect(), componentSettingSubFolder2);
        }

        /// <summary>
        /// The match ignores case, so "DRATAVO.IOT.Foo" and "Dratavo.Iot.Foo" both become "Foo".
        /// Null and empty are returned unchanged.
        /// </summary>
        private static string TrimDratavoIotPrefix(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            const string prefix = "Dratavo.Iot.";
            if (!input.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
            {
                return input;
            }

            return input.Substring(prefix.Length);
        }

        public static string GetProgramFilePathConnectService()
        {
            var assembly = Assembly.GetEntryAssembly();
            // Uses the untrimmed assembly name, so the install folder keeps the "Dratavo.Iot."
            // prefix while the data folder from GetPathConnectService drops it.
            var component = assembly.GetName().Name;

            return Path.Combine(GetProgramFilePathConnect(), component);
        }

        /// <summary>
        /// The result keeps its ".." segments because nothing normalizes it.
        /// TrimConnectExecutablePathDownToProgramFiles does resolve them.
        /// </summary>
        public static string BuildProgramFilePathConnectService(string installDir, string relativeExePath) =>
            Path.Combine(installDir, relativeExePath, "..\\..\\..\\..\\");

        /// <summary>
        /// The executable file counts as the first step: C:\Install\A\B\C\app.exe gives C:\Install\
        /// with a trailing separator.
        /// </summary>
        public static string TrimConnectExecutablePathDownToProgramFiles(string absoluteExePath) =>
            Path.GetFullPath(Path.Combine(absoluteExePath, "..\\..\\..\\..\\"));

        public static string BuildPathWebServerRoot(string installDir) => Path.Combine(installDir, FrontendRelativePath);
        #endregion


        #region Tmp Functions
        public static string GetTempFilePath()
        {
            var path = Path.GetTempPath();                   // use the temporary folder

            //possible conflicts if 5 instances of our unit tests are run in parallel https://stackoverflow.com/a/16301758
            var filename = Path.GetRandomFileName();
            var fullPath = Path.Combine(path, filename);     // combine the strings into a file path
            // The file is created empty and closed at once, so the caller gets a path that already
            // exists and must delete it.
            File.Create(fullPath).Dispose();                 // create the file

            return fullPath;
        }
        public static string GetDefaultConnectInstallPath()
        {
            // ExpandEnvironmentVariables leaves "%ProgramW6432%" as literal text when the variable
            // is not defined.
            var programFilesPath = Environment.ExpandEnvironmentVariables("%ProgramW6432%");
            return Path.Combine(programFilesPath, "DRATAVO", "Connect");
        }
        #endregion
    }
}
