using System;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using Serilog;

namespace Dratavo.Connect.Common.DeviceTypeDefinition
{
    /// <summary>
    /// Packs the device type definitions folder into the zip kept in the DTD database, and unpacks it
    /// into a service's program folder.
    /// </summary>
    public static class DtdPackageUtilities
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(DtdPackageUtilities));

        /// <summary>
        /// Zips the contents of sourceDtdPath into tempFolder (created if missing); returns the zip's path.
        /// </summary>
        public static string CreateDtdZip(string sourceDtdPath, string tempFolder, string zipFileName = "DeviceTypeDefinitions.zip")
        {
            Directory.CreateDirectory(tempFolder);
            var zipPath = Path.Combine(tempFolder, zipFileName);
            File.Delete(zipPath);
            ZipFile.CreateFromDirectory(sourceDtdPath, zipPath);
            return zipPath;
        }

        /// <summary>
        /// The version a package's file name carries (e.g. "DeviceTypeDefinitions_2.4.1.zip" gives "2.4.1"); Unknown when it has none.
        /// </summary>
        public static string GetVersionFromFileName(string fileName)
        {
            var match = Regex.Match(Path.GetFileNameWithoutExtension(fileName ?? string.Empty), @"\d+(\.\d+)+");
            return match.Success ? match.Value : DtdPackageDescriptor.UnknownDtdVersion;
        }

        /// <summary>
        /// Extracts the zip into destinationPath, replacing files already there; false when it fails.
        /// </summary>
        public static bool InstallDtdZip(string zipFilePath, string destinationPath)
        {
            try
            {
                Directory.CreateDirectory(destinationPath);
                ZipFile.ExtractToDirectory(zipFilePath, destinationPath, overwriteFiles: true);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to extract {ZipFilePath} to {DestinationPath}", zipFilePath, destinationPath);
                return false;
            }
        }
    }
}
