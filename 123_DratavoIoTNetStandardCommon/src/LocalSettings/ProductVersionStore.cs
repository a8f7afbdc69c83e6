using System;
using System.IO;
using Dratavo.IoT.NetStandardCommon.Logging;

namespace Dratavo.IoT.NetStandardCommon.LocalSettings
{
    public class ProductVersionStore : ObjectPersister
    {
        private const string DefaultProductVersion = "2.4";
        private static string fileName = "ProductVersionStore.dat"; 

        public ProductVersionStore(ILogWrapper log) : base(GetPath(), null, log) { }

        public void SetProductVersion(string productVersion)
        {
            CleanUpFromOldPath();
            Write(productVersion);
        }

        public string GetProductVersion()
        {
           return Read<string>() ?? GetProductVersionFromOldPath() ?? DefaultProductVersion;
        }

        private static string GetPath() => Path.Combine(Paths.GetPathConnect(), fileName);

        public string GetProductVersionFromOldPath()
        {
            var oldFolderFilePath = Path.Combine(Paths.GetPathSettings(), fileName);
            return Read<string>(oldFolderFilePath);
        }

        private void CleanUpFromOldPath()
        {
            try
            {
                var oldFolderFilePath = Path.Combine(Paths.GetPathSettings(), fileName);
                if (!File.Exists(oldFolderFilePath))
                {
                    return;
                }

                File.Delete(oldFolderFilePath);
            }
            catch (Exception e)
            {
                cz.Warn("Cound not clean up old product version store .dat file", e);
            }
        }
    }
}
