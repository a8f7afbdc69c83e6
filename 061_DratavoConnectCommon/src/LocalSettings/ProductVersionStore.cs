using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.Logging;
using System;
using System.IO;

namespace Dratavo.Connect.Common.LocalSettings;

/// <summary>
/// This class is used to keep the product version state.
/// For example when upgrading from 2.4 to 2023.1 during the update the product version state is set to "pending" and after the update is finished and product version should be set to 2023.1.
/// </summary>
public class ProductVersionStore : ObjectPersister
{
    /// <summary>
    /// The same file name is used at the root, per-component, old Settings and target-directory
    /// locations.
    /// </summary>
    private static string fileName = "ProductVersionStore.dat";
    /// <summary>
    /// This is returned when no store exists anywhere, so a missing store reads as this version.
    /// </summary>
    public const string DefaultProductVersion = "2.4";

    /// <summary>
    /// Constructs a product version store in a target directory.
    /// Use this constructor if you want to write or read the target product version of an upgrade.
    /// </summary>
    /// <param name="targetDirectory">
    /// The product version is stored in the ProductVersionStore.dat file in targetDirectory.
    /// </param>
    public ProductVersionStore(string targetDirectory)
        : base(Path.Combine(targetDirectory, fileName), null, GlobalLogManager.CreateLogWrapper<ProductVersionStore>())
    {
    }

    /// <summary>
    /// Constructs a product version store. Use this constructor if you want to get the current version of DRATAVO connect.
    /// </summary>
    public ProductVersionStore(ILogWrapper log, FileContainer container = null)
        : base(GetPath(), null, log, container)
    {
    }

    /// <summary>
    /// Constructs a product version store.
    /// Use this constructor if you want to get the current version of DRATAVO connect.
    /// </summary>
    public ProductVersionStore(ILogWrapper log, string component, FileContainer container = null)
        : base(GetPath(component), null, log, container)
    {
    }

    /// <summary>
    /// The old Settings copy is deleted first, so GetProductVersion's fallback can't later return a
    /// stale value.
    /// </summary>
    public void SetProductVersion(string productVersion)
    {
        CleanUpFromOldPath();
        Write(productVersion, false);
    }

    /// <summary>
    /// This writes with the persister's alternate flag, which differs from SetProductVersion only
    /// in that argument.
    /// </summary>
    public void SetProductVersionUnsafe(string productVersion)
    {
        CleanUpFromOldPath();
        Write(productVersion, true);
    }

    /// <summary>
    /// This removes only the component's old Settings copy. The write goes to this instance's path,
    /// which a component-less constructor would point at the root.
    /// </summary>
    public void SetProductVersionForComponent(string productVersion, string component)
    {
        CleanUpFromOldComponentPath(component);
        Write(productVersion, false);
    }

    /// <summary>
    /// Gets the current product version. Since this method may be called before either
    /// 2023.2 or 2025.1 has been installed, it may be called before the new path has been
    /// created, so for backward compatibility, it will return the previous path where the
    /// store is located when the new location has not been created. It will always return
    /// the version in the new location if a version has been set in the new location.
    /// </summary>
    /// <returns>The current product version</returns>
    public string GetProductVersion()
    {
        // Lookup order is the new location, then the old Settings location, then
        // DefaultProductVersion, so the result is never null.
        return Read<string>() ?? GetProductVersionFromOldPath() ?? DefaultProductVersion;
    }
    
    /// <summary>
    /// Gets the current product version. Since this method may be called before 2023.2 or 2025.1 has been
    /// installed, it may be called before the new path has been
    /// created, this will not fallback on checking the old path.
    /// </summary>
    /// <returns>The current product version</returns>
    public string GetProductVersionForPA()
    {
        // This skips the old-path fallback, so a store only in Settings reads as
        // DefaultProductVersion.
        return Read<string>() ?? DefaultProductVersion;
    }

    private static string GetPath()
    {
        return Path.Combine(Paths.GetPathConnect(), fileName);
    }

    private static string GetPath(string component)
    {
        return Path.Combine(Paths.GetPathConnect(), component, fileName);
    }

    /// <summary>
    /// Will read from old product version store path, first introduced in 2022.2 release.
    /// </summary>
    /// <returns>The last known current product version</returns>
    public string GetProductVersionFromOldPath()
    {
        // Settings resolves under the entry assembly's folder, so this old path differs by calling
        // service.
        var oldPath = Path.Combine(Paths.GetPathSettings(), fileName);
        var oldProductVersion = Read<string>(oldPath);

        return oldProductVersion;
    }

    /// <summary>
    /// Cleans up old product version store file from Settings folder left over from 2022.2 release
    /// </summary>
    private void CleanUpFromOldPath()
    {
        // A failed delete is only logged, so setting the version still goes ahead.
        try
        {
            var oldPath = Path.Combine(Paths.GetPathSettings(), fileName);
            if (!File.Exists(oldPath))
            {
                return;
            }

            File.Delete(oldPath);
        }
        catch (Exception ex)
        {
            Log.Warn("Cound not clean up old product version store .dat file", ex);
        }
    }

    private void CleanUpFromOldComponentPath(string component)
    {
        try
        {
            var oldPath = Path.Combine(Paths.GetPathSettings(), component, fileName);
            if (!File.Exists(oldPath))
            {
                return;
            }

            File.Delete(oldPath);
        }
        catch (Exception ex)
        {
            Log.Warn("Cound not clean up old product version store .dat file", ex);
        }
    }
}
