using System;
using System.IO;
using System.Reflection;

namespace Dratavo.IoT.NetStandardCommon.LocalSettings
{
    /// <summary>
    /// Provides singleton access to common paths in use by MobiControl Connect. 
    /// </summary>
    public static class Paths
    {
        public const string FrontendRelativePath = "Dratavo.IoT.ManagementServer.Frontend\\dist";

        #region Path builders
        public static string GetPathForArchive(string archiveSubFolderName)
        {
            return Path.Combine(GetPathConnect(), "Archive", archiveSubFolderName);
        }

        public static string GetPathForAppConfigJson(string component)
        {
            return GetPathForAppConfig(component, "json");
        }

        public static string GetPathForAppConfig(string component)
        {
            return GetPathForAppConfig(component, "config");
        }

        private static string GetPathForAppConfig(string component, string extension)
        {
            if (!string.IsNullOrEmpty(component))
            {
                return Path.Combine(GetPathConnect(), component, "Config", $"AppSettings.{extension}");
            }

            return Path.Combine(GetPathConnectService(), "Config", $"AppSettings.{extension}");
        }

        public static string GetOldConfigDirectory(string componentType) => Path.Combine(GetPathConnect(), componentType);

        public static string GetOldAppConfigPath(string componentType) => Path.Combine(GetPathConnect(), componentType, "Config", "AppSettings.config");

        public static string GetOldCertificatesPath(string componentType) => Path.Combine(GetPathConnect(), componentType, "Certificates");

        public static string GetPathXsightCertificate() => Path.Combine(GetPathConnect(), "XsightCertificate");

        public static string GetPathMobiControlCertificate() => Path.Combine(GetPathConnect(), "MobiControlCertificate");

        public static string GetPathRegistryServiceCertificate() => Path.Combine(GetPathConnect(), "RegistryServiceCertificate");

        public static string GetPathRegistryServiceTestCertificate() => Path.Combine(GetPathConnect(), "RegistryServiceTestCertificate");
        #endregion

        #region Certificates
        public static string GetCertificateDirectoryPath(string component = null)
        {
            if (!string.IsNullOrEmpty(component))
            {
                return Path.Combine(GetPathConnect(), component, "Certificates");
            }

            return Path.Combine(GetPathConnectService(), "Certificates");
        }

        public static string GetCertificateFilePath(string componentName, string fileName)
        {
            return Path.Combine(GetCertificateDirectoryPath(componentName), fileName);
        }

        public static string GetCertificateFilePath(string fileName)
        {
            return Path.Combine(GetCertificateDirectoryPath(GetNameFromAssembly()), fileName);
        }
        #endregion

        #region DTD
        public static string GetPathDtdZipDirectory() => Path.Combine(GetPathConnect(), "DeviceTypeDefinitions");

        public static string GetPathDtdZipFile(string fileName) => Path.Combine(GetPathConnect(), "DeviceTypeDefinitions", fileName);
        #endregion

        #region DTD extract
        //Directory to where DTDs are extracted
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
        #endregion

        #region Path Builder
        public static string GetPathLog() => Path.Combine(GetPathConnect(), "Logs");

        public static string GetPathFileStoreFilesDefault() => Path.Combine(GetPathConnect(), "FileStore");

        public static string GetPathSettings() => GetPathSettingsForConnectService();

        public static string GetPathSettingsForConnectService(string componentSettingSubFolder = null) => Path.Combine(GetPathConnectService(componentSettingSubFolder), "Settings");

        public static string GetPathEndUserLicenseAgreement() => Path.Combine(GetProgramFilePathConnectService(), "EndUserLicenseAgreement");

        public static string GetPathLogBuffer() => Path.Combine(GetPathConnectService(), "LogBuffer");

        public static string GetFileLogBuffer() => Path.Combine(GetPathLogBuffer(), "Buffer.log");
        #endregion

        #region Path explorer

        //C:\ProgramData\DRATAVO\Connect
        public static string GetPathConnect() => Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "DRATAVO",
                    "Connect"
                );

        //C:\Program Files\DRATAVO\MobiControlConnect
        public static string GetProgramFilePathConnect() => Path.GetFullPath(
            Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "..", "..", "..", "..")
        );

        public static string GetSimulatorsStatePath() => Path.Combine(GetPathConnect(), "SimulatorsStates");

        public static string AddConnectRootIfMisssing(this string path)
        {
            if (Path.IsPathRooted(path))
            {
                return path;
            }

            return Path.Combine(GetPathConnect(), path);
        }

        #endregion

        #region Assembly
        private static string GetNameFromAssembly()
        {
            var assemblyName = Assembly.GetEntryAssembly().GetName().Name;
            return TrimDratavoIotPrefix(assemblyName);
        }

        //C:\ProgramData\DRATAVO\Connect\Server
        private static string GetPathConnectService(string componentSettingSubFolder = null)
        {
            var folderName = componentSettingSubFolder ?? Assembly.GetEntryAssembly().GetName().Name;
            folderName = TrimDratavoIotPrefix(folderName);

            return Path.Combine(GetPathConnect(), folderName);
        }

        private static string TrimDratavoIotPrefix(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            var prefix = "Dratavo.Iot.";

            if (!input.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
            {
                return input;
            }

            return input.Substring(prefix.Length);
        }

        //C:\Program Files\DRATAVO\MobiControlConnect\Dratavo.Iot.Server
        public static string GetProgramFilePathConnectService()
        {
            var assemblyName = Assembly.GetEntryAssembly().GetName().Name;
            return Path.Combine(GetProgramFilePathConnect(), assemblyName);
        }

        public static string BuildProgramFilePathConnectService(string installDir, string relativeExePath)
        {
            return Path.Combine(installDir, relativeExePath, @"..\..\..\..\");
        }

        public static string BuildPathWebServerRoot(string installDir)
        {
            return Path.Combine(installDir, FrontendRelativePath);
        }
        #endregion

        public static string GetTempFilePath()
        {
            var path = Path.GetTempPath();
            var fileName = Path.GetRandomFileName();
            var fullPath = Path.Combine(path, fileName);
            File.Create(fullPath).Dispose(); // Ensure the file exists.
            return fullPath;
        }
    }
}
