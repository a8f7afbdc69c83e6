/*
 * Supplies per-version install layout details: the web server root under the install directory and
 * the Program Files folder names that belong to a Connect component. V1 uses the Dratavo.IoT names
 * and works out the root folder name from the service executable path. For the SOTICONNECTMS
 * service, both versions also list its database and frontend folders.
 */
using Dratavo.Connect.Common.Cloning;

namespace Dratavo.Connect.Installer.Common.Actions;

public class NamespaceSpecificActionsV1 : NamespaceSpecificActionsBase
{
    public override string BuildWebServerRoot(string installDir)
    {
        return Path.Combine(installDir, @"Dratavo.IoT.ManagementServer.Frontend\dist");
    }

    public override string[] GetProgramFilesFolderNames(ConnectComponentInfo componentInfo)
    {
        // Only the name of the resulting folder is kept, not its full path.
        string rootProgramFilesFolder = TrimConnectExecutablePathDownToProgramFiles(componentInfo.ServicePath);

        string[] programFilesFolders =
        [
            new DirectoryInfo(rootProgramFilesFolder).Name
        ];
        
        // Any other service name gets just the single root folder.
        return componentInfo.ServiceName != "SOTICONNECTMS"
            ? programFilesFolders
            : [..programFilesFolders, "Dratavo.IoT.ManagementServer.Database", "Dratavo.IoT.ManagementServer.Frontend"];
    }

    /// <summary>
    /// Four ".." segments step back over the executable name and three more folders. For example,
    /// /opt/P/X/a/b/svc resolves to /opt/P, whose name is P.
    /// </summary>
    private static string TrimConnectExecutablePathDownToProgramFiles(string absoluteExePath)
    {
        // linux exes are paths that have no extension
        if(!OperatingSystem.IsWindows())
        {
            absoluteExePath = Path.ChangeExtension(absoluteExePath, null);
        }
        
        // take 4 levels up to get to the root install folder (Program Files)
        return Path.GetFullPath(Path.Combine(absoluteExePath, "../../../../"));
    }
}

/// <summary>
/// Keeps the V1 layout but with the Dratavo.Connect names; the root folder comes from the base
/// implementation.
/// </summary>
public class NamespaceSpecificActionsV2 : NamespaceSpecificActionsBase
{
    public override string BuildWebServerRoot(string installDir)
    {
        return Path.Combine(installDir, @"Dratavo.Connect.ManagementServer.Frontend\dist");
    }

    public override string[] GetProgramFilesFolderNames(ConnectComponentInfo componentInfo)
    {
        // The base entries stay first, and the extra folders for the management server service are
        // appended after them.
        string[] programFilesFolders =  base.GetProgramFilesFolderNames(componentInfo);
        
        return componentInfo.ServiceName != "SOTICONNECTMS"
            ? programFilesFolders
            : [..programFilesFolders, "Dratavo.Connect.ManagementServer.Database", "Dratavo.Connect.ManagementServer.Frontend"];
    }
}
