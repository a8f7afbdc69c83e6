using Dratavo.Connect.Common.Installer;

namespace Dratavo.Connect.Installer.Screens;

/// <summary>
/// Summary of the cluster the REST Protocol Adapter joins (MS, LS, adapter name and target); the
/// page itself is defined in the base class.
/// </summary>
public class ConfigurePARestClusterFinal : ConfigurePAClusterFinalBase
{
    private static ConfigurePARestClusterFinal instance;

    protected override ServiceNamesEnum ServiceName => ServiceNamesEnum.SOTICONNECTPAREST;

    private ConfigurePARestClusterFinal()
    {
        Name = "ConfigurePARestClusterFinal";
        FirstTimeInitialize();
    }

    internal static ConfigurePARestClusterFinal Instance
    {
        get
        {
            instance ??= new ConfigurePARestClusterFinal();
            // Refreshed on every access, so a changed cluster target is shown.
            RefreshInstance(instance);
            return instance;
        }
    }
}
