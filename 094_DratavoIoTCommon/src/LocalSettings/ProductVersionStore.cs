/*
 * Persists the product version string in ProductVersionStore.dat through the ObjectPersister base,
 * and retires an older copy kept in the Settings folder. The setters delete that older file before
 * writing. GetProductVersion reads the current file first, then the older one, then falls back to
 * "2.4". The constructors choose the file location: a given directory, the data root, or a
 * component folder under it.
 */
using System;
using System.IO;
using Dratavo.IoT.Common.HostAccess;
using Dratavo.IoT.Common.Logging;

namespace Dratavo.IoT.Common.LocalSettings
{
    public class ProductVersionStore : ObjectPersister
    {
        public const string DefaultProductVersion = "2.4";
        private static string fileName = "ProductVersionStore.dat";

        /// <param name="targetDirectory">
        /// The directory where the product version file will be stored (the filename has already been defined) </param>
        public ProductVersionStore(string targetDirectory) : base(Path.Combine(targetDirectory, fileName), 
                                                                  null, 
                                                                  GlobalLogManager.CreateLogWrapper<ProductVersionStore>())
        {
        }

        public ProductVersionStore(ILogWrapper log, FileContainer container = null) : base(GetPath(), null, log, container)
        {
        }

        public ProductVersionStore(ILogWrapper log, string component, FileContainer container = null) : base(GetPath(component), null, log, container)
        {
        }
        
        public void SetProductVersion(string productVersion)
        {
            CleanUpFromOldPath();
            // The old file is removed before writing, so after a set only the new location holds a
            // version.
            Write(productVersion, false);
        }

        public void SetProductVersionUnsafe(string productVersion)
        {
            CleanUpFromOldPath();
            Write(productVersion, true);
        }

        public void SetProductVersionForComponent(string productVersion, string component)
        {
            // Targets the older copy in a subfolder named after the given component, inside the
            // running component's Settings folder.
            CleanUpFromOldComponentPath(component);
            Write(productVersion, false);
        }

        public string GetProductVersion()
        {
            return Read<string>() ?? GetProductVersionFromOldPath() ?? DefaultProductVersion;
        }

        public string GetProductVersionForPA()
        {
            // Unlike GetProductVersion, this does not consult the older Settings path.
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

        public string GetProductVersionFromOldPath()
        {
            // The older location is the running component's Settings folder. For example, entry
            // assembly Dratavo.Iot.Foo gives ...\Connect\Foo\Settings\ProductVersionStore.dat.
            var oldPath = Path.Combine(Paths.GetPathSettings(), fileName);
            return Read<string>(oldPath);
        }

        private void CleanUpFromOldPath()
        {
            // Failures are caught and reported as a warning, so the write that follows still
            // happens.
            try
            {
                var oldPath = Path.Combine(Paths.GetPathSettings(), fileName);
                if (!File.Exists(oldPath)) { return; }
                File.Delete(oldPath);
            }
            catch (Exception ex)
            {
                oh.Warn("Cound not clean up old product version store .dat file", ex);
            }
        }

        private void CleanUpFromOldComponentPath(string component)
        {
            try
            {
                var oldPath = Path.Combine(Paths.GetPathSettings(), component, fileName);
                if (!File.Exists(oldPath)) { return; }
                File.Delete(oldPath);
            }
            catch (Exception ex)
            {
                oh.Warn("Cound not clean up old product version store .dat file", ex);
            }
        }

    }
}
