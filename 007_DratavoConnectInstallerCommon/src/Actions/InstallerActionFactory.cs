/*
 * Picks a version-specific implementation of each installer action by comparing a Connect product
 * version against the VersionOrder thresholds. A default target version is stored on construction
 * and can be replaced later through SetCompatibilityVersion. Each Get method takes an optional
 * version that overrides that default for the one call only. Every Get method builds a new
 * instance on each call, and the performance profile action throws instead for versions below
 * 2026.0.0.
 */
using Serilog;
using Dratavo.Connect.Common;

namespace Dratavo.Connect.Installer.Common.Actions;

public class InstallerActionFactory
{
    private static readonly ILogger Log = Serilog.Log.ForContext(typeof(InstallerActionFactory));

    /// <summary>
    /// Default used by each Get method when its argument is null; it changes only through
    /// SetCompatibilityVersion.
    /// </summary>
    public ProductVersion CommonTargetVersion { get; private set; }

    public InstallerActionFactory(ProductVersion version)
    {
        SetCompatibilityVersion(version);
    }

    public void SetCompatibilityVersion(ProductVersion version)
    {
        Log.Information("Setting Installer action to compatible with Connect v{ProductVersion}", version);
        CommonTargetVersion = version;
    }

    public SaveCertificateFromInstallerActionBase GetSaveCertificateFromInstallerAction(ProductVersion? version = null)
    {
        version ??= CommonTargetVersion;
        
        // Versions below 2025.0.0 get V1, and every version from 2025.0.0 on gets V2.
        if(version < VersionOrder.V2025_0_0)
        {
            return new SaveCertificateFromInstallerActionV1();
        }

        // V3 (2025.0.2) and V4 (2026.1) are declared nowhere; later schemas keep V2's insert.
        return new SaveCertificateFromInstallerActionV2();
    }

    public CheckConfigOverridesActionBase GetCheckConfigOverridesBeforeRestoreAction(ProductVersion? version = null)
    {
        version ??= CommonTargetVersion;
        
        // From 2025.0.2 on, the base class itself is returned, so it must be instantiable and
        // carries the current behaviour.
        if (version < VersionOrder.V2025_0_2)
        {
            return new CheckConfigOverridesActionV1();
        }

        return new CheckConfigOverridesActionBase();
    }
    
    public LsClientConfigActionBase GetLsClientConfigAction(ProductVersion? version = null)
    {
        version ??= CommonTargetVersion;
        
        // There are three bands: below 2024.1.0 gives V1, 2024.1.0 up to but not including
        // 2026.0.0 gives V2, and anything later gives V3. For example, 2025.0.2 lands in V2, and
        // the resolved version is passed on to the constructor.
        if(version < VersionOrder.V2024_1_0)
        {
            return new LsClientConfigActionV1(version);
        }
        
        if (version < VersionOrder.V2026_0_0)
        {
            return new LsClientConfigActionV2(version);
        }

        return new LsClientConfigActionV3(version);
    }
    
    public ConfigurePaCertActionBase GetConfigurePaCertAction(ProductVersion? version = null)
    {
        version ??= CommonTargetVersion;
        
        return version < VersionOrder.V2025_0_0 ? new ConfigurePaCertActionV1() : new ConfigurePaCertActionV2();
    }
    
    public NamespaceSpecificActionsBase GetNamespaceSpecificActions(ProductVersion? version = null)
    {
        version ??= CommonTargetVersion;
        
        // The cutoff is 2026.1.0, so 2026.0.x still gets the V1 folder names.
        return version < VersionOrder.V2026_1_0 ? new NamespaceSpecificActionsV1() : new NamespaceSpecificActionsV2();
    }
    
    public PerformanceProfileActionBase GetPerformanceProfileAction(ProductVersion? version = null)
    {
        version ??= CommonTargetVersion;
        
        // Old targets fail loudly here rather than getting an action that cannot apply.
        if (version < VersionOrder.V2026_0_0)
        {
            throw new NotSupportedException($"Performance profile configuration is not supported for Connect {version}. " +
                                          $"Version 2026.0.0 or later is required.");
        }

        // A version such as 2026.1.0 gets V1, and only 2027.0.0 or later gets V2.
        return version < VersionOrder.V2027_0_0
            ? new PerformanceProfileActionV1()
            : new PerformanceProfileActionV2();
    }
}
