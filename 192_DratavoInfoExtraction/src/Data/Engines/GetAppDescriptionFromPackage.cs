/*
 * Builds a full application description for an installed package from its identity, its display
 * name and the manifest at its install location. Hash fields are left null.
 */
using System;
using Dratavo.InfoExtraction.Interfaces;
using Dratavo.InfoExtraction.Models;

namespace Dratavo.InfoExtraction.Data.Engines
{
    public class GetAppDescriptionFromPackage : IFullApplicationDescription
    {
        /// <summary>
        /// Fixed label used as the application type for every package.
        /// </summary>
        private const string AppxFile = "Appx File";
        private const string AppxBinaryName = "APPX";

        public FullApplicationDescription GetAppFullData(InputForFullDescription input)
        {
            string version = string.Format("{0}.{1}.{2}.{3}", input.Package.Id.Version.Major,
                input.Package.Id.Version.Minor, input.Package.Id.Version.Build, input.Package.Id.Version.Revision);

            // The package's identity Name fills both ApplicationId and ProductName, and AppId is
            // read from the manifest found at the installed location's path.
            return new FullApplicationDescription
            {
                FileInfo = new FileInfo
                {
                    ApplicationName = input.PackageDisplayName,
                    ApplicationType = AppxFile,
                    Version = version,
                    PackageFamilyName = input.Package.Id.FamilyName,
                    PackageFullName = input.Package.Id.FullName,
                    ApplicationId = input.Package.Id.Name,
                    AppId = AppxManifest.FromPath(input.Package.InstalledLocation.Path).AppId
                },
                PublisherInfo = new PublisherInfo
                {
                    ProductName = input.Package.Id.Name,
                    BinaryName = AppxBinaryName,
                    Publisher = input.Package.Id.Publisher
                },
                HashInfo = new HashInfo
                {
                    Sha256Hash = null,
                    Sha1Hash = null
                }
            };
        }
    }
}
