using Dratavo.Connect.Common.Extensions;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Dratavo.Connect.Common.LocalSettings;
#pragma warning disable SA1201

public static class Paths
{
    /// <summary>
    /// This is relative, so BuildPathWebServerRoot combines it with an install root.
    /// </summary>
    public static readonly string FrontendRelativePath = Path.Combine("Dratavo.Connect.ManagementServer.Frontend", "dist");
    
    /// <summary>
    /// These are absolute Linux roots, used for the log folder and the default install path outside
    /// Windows.
    /// </summary>
    public const string Var = "/var";
    public const string Usr = "/usr";
    public const string Opt = "/opt";

    public static string GetPathForArchive(string archiveSubFolderName)
    {
        return Path.Combine(GetPathConnect(), "Archive", archiveSubFolderName);
    }

    public static string GetPathForAppConfigJson(string component = null)
    {
        return GetPathForAppConfig(component, "json");
    }

    public static string GetPathForAppConfig(string component)
    {
        return GetPathForAppConfig(component, "config");
    }

    private static string GetPathForAppConfig(string component, string extension)
    {
        return Path.Combine(GetPathConfigDirectory(component), $"appsettings.{extension}");
    }

    /// <summary>
    /// With no component, the folder is named after the running entry assembly, so each service
    /// gets its own Config folder.
    /// </summary>
    public static string GetPathConfigDirectory(string component = null)
    {
        // An empty string is treated the same as null.
        return !string.IsNullOrEmpty(component)
            ? Path.Combine(GetPathConnect(), component, "Config")
            : Path.Combine(GetPathConnectService(), "Config");
    }

    public static string GetOldConfigDirectory(string componentType)
    {
        return Path.Combine(GetPathConnect(), componentType);
    }

    public static string GetOldAppConfigPath(string componentType)
    {
        return Path.Combine(GetPathConnect(), componentType, "Config", "appsettings.config");
    }

    public static string GetOldCertificatesPath(string componentType)
    {
        return Path.Combine(GetPathConnect(), componentType, "Certificates");
    }

    public static string GetPathXsightCertificate()
    {
        return Path.Combine(GetPathConnect(), "XsightCertificate");
    }

    public static string GetPathMobiControlCertificate()
    {
        return Path.Combine(GetPathConnect(), "MobiControlCertificate");
    }

    public static string GetPathRegistryServiceCertificate()
    {
        return Path.Combine(GetPathConnect(), "RegistryServiceCertificate");
    }

    public static string GetPathRegistryServiceTestCertificate()
    {
        return Path.Combine(GetPathConnect(), "RegistryServiceTestCertificate");
    }

    public static string GetCertificateDirectoryPath(string component = null)
    {
        return !string.IsNullOrEmpty(component)
            ? Path.Combine(GetPathConnect(), component, "Certificates")
            : Path.Combine(GetPathConnectService(), "Certificates");
    }

    public static string GetCertificateFilePath(string componentName, string fileName)
    {
        return Path.Combine(GetCertificateDirectoryPath(componentName), fileName);
    }

    /// <summary>
    /// The component name comes from the entry assembly, so the result depends on which executable
    /// is running.
    /// </summary>
    public static string GetCertificateFilePath(string fileName)
    {
        return Path.Combine(GetCertificateDirectoryPath(GetNameFromAssembly()), fileName);
    }

    public static string GetPathDtdZipDirectory()
    {
        return Path.Combine(GetPathConnect(), "DeviceTypeDefinitions");
    }

    public static string GetPathDtdZipFile(string fileName)
    {
        return Path.Combine(GetPathConnect(), "DeviceTypeDefinitions", fileName);
    }

    /// <summary>
    /// Each session extracts into its own subfolder under DeviceTypeDefinitions, and all the
    /// Get*(sessionId) paths below nest inside it.
    /// </summary>
    public static string GetPathDtdExtract(string sessionId)
    {
        return Path.Combine(GetPathDtdZipDirectory(), sessionId);
    }

    public static string GetPathSemanticModels(string sessionId)
    {
        return Path.Combine(GetPathDtdExtract(sessionId), "SemanticModels");
    }

    public static string GetPathProtocolDefinition(string sessionId)
    {
        return Path.Combine(GetPathDtdExtract(sessionId), "ProtocolDefinitions");
    }

    public static string GetPathCanvases(string sessionId)
    {
        return Path.Combine(GetPathDtdExtract(sessionId), "Canvases");
    }

    public static string GetPathCertifiedDevices(string sessionId)
    {
        return Path.Combine(GetPathDtdExtract(sessionId), "CertifiedDevices");
    }

    public static string GetPathDeviceImages(string sessionId)
    {
        return Path.Combine(GetPathDtdExtract(sessionId), "DeviceImages");
    }

    public static string GetPathDeviceViews(string sessionId)
    {
        return Path.Combine(GetPathDtdExtract(sessionId), "DeviceViews");
    }

    public static string GetPathPropertyRendererDefinitions(string sessionId)
    {
        return Path.Combine(GetPathDtdExtract(sessionId), "PropertyRendererDefinitions");
    }

    public static string GetPathTranslations(string sessionId)
    {
        return Path.Combine(GetPathDtdExtract(sessionId), "Translations");
    }

    public static string GetPathConverters(string sessionId)
    {
        return Path.Combine(GetPathDtdExtract(sessionId), "SemanticConverters");
    }

    public static string GetPathInterpreters(string sessionId)
    {
        return Path.Combine(GetPathDtdExtract(sessionId), "SemanticInterpreters");
    }

    /// <summary>
    /// On Linux logs go to /var/log/DRATAVO/Connect; elsewhere they go under the shared data root.
    /// </summary>
    public static string GetPathLog()
    {
        return OperatingSystem.IsLinux()
            ? Path.Combine(Var, "log", "DRATAVO", "Connect")
            : Path.Combine(GetPathConnect(), "Logs");
    }

    [Obsolete("Please do not use this path anymore, replace it with FileStore.GetPathFileStoreFiles()")]
    public static string GetPathFileStoreFilesDefault()
    {
        return Path.Combine(GetPathConnect(), "FileStore");
    }

    /// <summary>
    /// This is the Settings folder of the entry assembly's own service folder.
    /// </summary>
    public static string GetPathSettings()
    {
        return GetPathSettingsForConnectService();
    }

    public static string GetPathSettingsForConnectService(string componentSettingSubFolder = null)
    {
        return Path.Combine(GetPathConnectService(componentSettingSubFolder), "Settings");
    }

    public static string GetPathEndUserLicenseAgreement()
    {
        return Path.Combine(GetProgramFilePathConnectService(), "EndUserLicenseAgreement");
    }

    public static string GetPathLogBuffer()
    {
        return Path.Combine(GetPathConnectService(), "LogBuffer");
    }

    public static string GetFileLogBuffer()
    {
        return Path.Combine(GetPathLogBuffer(), "LogBuffer.bin");
    }

    /// <summary>
    /// This is the shared data root that most paths here build on; it is CommonApplicationData plus
    /// DRATAVO/Connect.
    /// </summary>
    public static string GetPathConnect()
    {
        var commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        return Path.Combine(commonAppData, "DRATAVO", "Connect");
    }

    /// <summary>
    /// IMPORTANT. This method will be incorrect when it's called by UMs.
    /// This is because the Assembly would be pointing to the UM folder.
    /// This method is to be used by Applications in the Connect service only (e.g. services, ConnectShell).
    /// Note, the GetPathConnectService has a similar problem. For certain UM installations, it should be using a subfolder within the UM directory instead of the subfolder named Connect.
    /// </summary>
    public static string GetProgramFilePathConnect()
    {
        // This walks up three levels from the entry executable's folder to the install root.
        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "..", "..", ".."));
    }

    public static string GetSimulatorsStatePath()
    {
        return Path.Combine(GetPathConnect(), "SimulatorsStates");
    }

    /// <summary>
    /// Similar to <see cref="Guid.NewGuid"/>, each call of this method returns a new file.
    /// The file is an empty string.
    /// Remember to call File.Delete after usage.
    /// </summary>
    public static string GetTempFilePath()
    {
        // Each call creates a real zero-length file under a random name, and the caller owns
        // deleting it.
        string tempRoot = Path.GetTempPath();
        string tempFileName = Path.GetRandomFileName();
        string tempPath = Path.Combine(tempRoot, tempFileName);
        // The stream is disposed at once so the file exists but stays closed for the caller to
        // reopen.
        File.Create(tempPath).Dispose();
        return tempPath;
    }

    /// <summary>
    /// Relative paths are resolved against the shared data root; rooted paths are returned
    /// unchanged.
    /// </summary>
    public static string AddConnectRootIfMisssing(this string path)
    {
        return Path.IsPathRooted(path) ? path : Path.Combine(GetPathConnect(), path);
    }

    /// <summary>
    /// Returns the path to connect service component path in the connect root directory.
    /// Returns the path to `subfolder` within the api path if `subfolder` is not null
    /// </summary>
    /// <param name="componentSettingSubFolder">The subfolder within the connect root folder</param>
    private static string GetPathConnectService(string componentSettingSubFolder = null)
    {
        // An explicit subfolder overrides the assembly name, and both are stripped of the product
        // prefix.
        var trimmedEntryAssemblyName = componentSettingSubFolder ?? Assembly.GetEntryAssembly().GetName().Name;
        trimmedEntryAssemblyName = TrimDratavoConnectPrefix(trimmedEntryAssemblyName);
        return Path.Combine(GetPathConnect(), trimmedEntryAssemblyName);
    }
    public static string GetPathForPortableInstaller()
    {
        return Path.Combine(GetPathConnectService(), "PortableInstaller");
    }
    public static string GetNameFromAssembly()
    {
        return TrimDratavoConnectPrefix(Assembly.GetEntryAssembly().GetName().Name);
    }
    /// <summary>
    /// On Linux the whole file name is kept, because executables there carry no extension.
    /// </summary>
    public static string GetNameFromExecPath(string path)
    {
        return TrimDratavoConnectPrefix(OperatingSystem.IsLinux() ? Path.GetFileName(path) : Path.GetFileNameWithoutExtension(path));
    }
    /// <summary>
    /// Trims the DRATAVO Connect prefix from the input string.
    /// </summary>
    /// <param name="input">The input string to be trimmed.</param>
    /// <returns>The trimmed string without the DRATAVO Connect prefix.</returns>
    private static string TrimDratavoConnectPrefix(string input)
    {
        // Null or empty input is returned unchanged instead of throwing.
        if (string.IsNullOrEmpty(input))
        {
            return input;
        }
        // Only the first matching prefix is removed, and the match ignores case. For example,
        // "dratavo.connect.Service" becomes "Service".
        var prefixes = new[] { "Dratavo.Connect.", "Dratavo.IoT." };
        foreach (var prefix in prefixes)
        {
            if (input.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
            {
                return input[prefix.Length..];
            }
        }

        return input;
    }

    /// <summary>
    /// Use this method to get the program files path for the Connect instance with the same name as the current assembly.
    /// </summary>
    /// <returns>The program files path for Connect instance with the same name as current assemly</returns>
    public static string GetProgramFilePathConnectService()
    {
        // The name is not prefix-trimmed here, unlike GetPathConnectService, so the install folder
        // keeps its full assembly name.
        var trimmedEntryAssemblyName = Assembly.GetEntryAssembly().GetName().Name;
        return Path.Combine(GetProgramFilePathConnect(), trimmedEntryAssemblyName);
    }

    /// <summary>
    /// Use this method to get the program files path for the Connect instance from the full path to an executable in that Connect instance.
    /// </summary>
    /// <param name="installDir">The installation path of a Connect instance. e.g. C:/Connect_2025.1/Connect</param>
    /// <param name="relativeExePath">The path to an executable relative to the Connect root folder. e.g. Connect.Service/Connect.Service.exe</param>
    /// <returns>The program files path for the Connect instance with the specified relative executable path</returns>
    public static string BuildProgramFilePathConnectService(string installDir, string relativeExePath)
    {
        // Executable with built from source have the extention taken out
        if (!OperatingSystem.IsWindows())
            relativeExePath = Path.ChangeExtension(relativeExePath, null);
        // Dropping the extension on non-Windows makes the relative path match extensionless
        // executables. The final three levels are then collapsed by GetFullPath.
        return Path.GetFullPath(Path.Combine(installDir, relativeExePath, @"../../../"));
    }

    /// <summary>
    /// Use this method to get the program files path for the Connect instance from the full path to an executable in that Connect instance.
    /// </summary>
    /// <param name="absoluteExePath">The full path to an executable in the Connect instance</param>
    /// <returns>The program files path for the Connect instance with the specified executable path</returns>
    public static string TrimConnectExecutablePathDownToProgramFiles(string absoluteExePath)
    {
        // Executable with built from source have the extention taken out
        if (!OperatingSystem.IsWindows())
            absoluteExePath = Path.ChangeExtension(absoluteExePath, null);
        return Path.GetFullPath(Path.Combine(absoluteExePath, @"../../../"));
    }

    /// <summary>
    /// A Windows path is kept as is; elsewhere a trailing ".exe" is removed, and null passes
    /// through.
    /// </summary>
    public static string GetExecutablePath(string path)
    {
        if (OperatingSystem.IsWindows())
        {
            return path;
        }
        return path?.TrimEndIfApplies(".exe");
    }

    /// <summary>
    /// Builds DRATAVO Connect frontend path
    /// Default DRATAVO Connect frontend folder: $"C:/ProgramData/Dratavo/Connect/{Dratavo.Connect.ManagementServer.Frontend}/dist/"
    /// </summary>
    /// <param name="installDir">A Connect instance root directory. e.g. /opt/DRATAVO/Connect or C:/Connnect</param>
    /// <returns>The path to Connect web front end directory</returns>
    public static string BuildPathWebServerRoot(string installDir)
    {
        return Path.Combine(installDir, FrontendRelativePath);
    }

    /// <summary>
    /// The location Connect service will install to by default
    /// </summary>
    /// <returns>The path to the Connect installation directory. e.g. /opt/DRATAVO/Connect or C:/Connnect</returns>
    public static string GetDefaultConnectInstallPath()
    {
        // On Windows this expands %ProgramW6432% to the 64-bit Program Files folder; otherwise it
        // uses /opt/DRATAVO/Connect.
        return Path.Combine(OperatingSystem.IsWindows() ? Environment.ExpandEnvironmentVariables("%ProgramW6432%") : Opt, "DRATAVO", "Connect");
    }
}
