/*
 * Picks the version-specific implementation of each installer action from a product version. The
 * constructor sets CommonTargetVersion, which each getter uses when no version is passed.
 * SetCompatibilityVersion can change it later, which affects only actions created afterwards. Each
 * getter returns a new instance on every call.
 */
using Serilog;
using Dratavo.IoT.Common;

namespace Dratavo.IoT.Installer.Common.Actions;

public class InstallerActionFactory
{
    public InstallerActionFactory(ProductVersion version)
    {
        SetCompatibilityVersion(version);
    }

    private static readonly ILogger Log = Serilog.Log.ForContext<InstallerActionFactory>();

    public ProductVersion CommonTargetVersion { get; private set; }

    public void SetCompatibilityVersion(ProductVersion version)
    {
        Log.Information("Setting Installer action to compatible with Connect v{ProductVersion}", version);
        CommonTargetVersion = version;
    }

    public SaveCertificateFromInstallerActionBase GetSaveCertificateFromInstallerAction(ProductVersion version=null)
    {
        version ??= CommonTargetVersion;
        // Below 2025.0.0 gives V1, from 2025.0.0 up to but not including 2025.0.2 gives V2, and
        // 2025.0.2 or later gives V3; for example, 2025.0.1 gets V2.
        if (version < VersionOrder.V2025_0_0)
        {
            return new SaveCertificateFromInstallerActionV1();
        }
        else if(version < VersionOrder.V2025_0_2)
        {
            return new SaveCertificateFromInstallerActionV2();
        }
        else
        {
            return new SaveCertificateFromInstallerActionV3();
        }
    }

    public CheckConfigOverridesActionBase GetCheckConfigOverridesBeforeRestoreAction(ProductVersion version = null)
    {
        version ??= CommonTargetVersion;
        // From 2025.0.2 on, the base class is returned, and its pre-restore check does nothing.
        if (version < VersionOrder.V2025_0_2)
        {
            return new CheckConfigOverridesActionV1();
        }
        else
        {
            return new CheckConfigOverridesActionBase();
        }
    }

    public LsClientConfigActionBase GetLsClientConfigAction(ProductVersion version = null)
    {
        version ??= CommonTargetVersion;
        // Each LS action also receives the version it was selected for.
        if (version < VersionOrder.V2024_1_0) // version <= 2024.0
        {
            return new LsClientConfigActionV1(version);
        }
        else if (version < VersionOrder.V2026_0_0) // version <=2025.9
        {
            return new LsClientConfigActionV2(version);
        }
        // version >= 2026.0.0
        return new LsClientConfigActionV3(version);
    }

    public ConfigurePaCertActionBase GetConfigurePaCertAction(ProductVersion version = null)
    {
        version ??= CommonTargetVersion;
        // 2025.0.0 is the switch point: before it the root is exported with a password (V1), and
        // from it without one (V2).
        if (version < VersionOrder.V2025_0_0)
        {
            return new ConfigurePaCertActionV1();
        }
        else
        {
            return new ConfigurePaCertActionV2();
        }
    }
}
