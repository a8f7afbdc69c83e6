namespace Dratavo.Connect.Installer.Common;

/// <summary>
/// Check of an extracted portable installer before the adapter runs it (the installer's EmbeddedResourceManager has
/// no such member; written from its caller, the UpdatePAFromPortableInstaller action).
/// </summary>
public static class EmbeddedResourceManagerExtensions
{
    private const string SilentInstallerAssemblyName = "Dratavo.Connect.SilentInstaller.dll";

    /// <summary>
    /// True when the silent installer carries its build info and at least one valid installer payload (the
    /// protocol adapters; the main payload is left out of portable installers) lies beside it.
    /// </summary>
    public static bool ValidatePaPortableInstallerFiles(this EmbeddedResourceManager resources, string portableInstallerPath)
    {
        var silentInstallerPath = Path.Combine(portableInstallerPath, SilentInstallerAssemblyName);
        if (!File.Exists(silentInstallerPath) || !resources.TryLoadAssemblyFromFile(silentInstallerPath))
        {
            return false;
        }

        var validPayloads = 0;
        foreach (var payload in resources.GetAvailablePayloadsAsMemoryStream())
        {
            using (payload)
            {
                validPayloads++;
            }
        }

        return validPayloads > 0;
    }
}
