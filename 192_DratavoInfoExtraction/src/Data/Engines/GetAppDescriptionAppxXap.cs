/*
 * Describes Appx and Xap packages: GetAppFullData passes the input's file path to the injected
 * modern-application service, and when the service returns a descriptor, its fields are copied
 * into the file, publisher and hash sections of a FullApplicationDescription. A null descriptor
 * gives a null result rather than an exception, while a null input throws ArgumentNullException.
 * The hash section is always created, but both of its hashes are left null, so anything that
 * displays hashes must cope with missing values.
 */
using System;
using Dratavo.InfoExtraction.Data.ModernAppInfoExtractionLogic;
using Dratavo.InfoExtraction.Interfaces;
using Dratavo.InfoExtraction.Models;
using FileInfo = Dratavo.InfoExtraction.Models.FileInfo;

namespace Dratavo.InfoExtraction.Data.Engines
{
    public class GetAppDescriptionAppxXap : IFullApplicationDescription
    {
        private const string AppxFile = "Appx File";
        private const string XapFile = "Xap File";
        private const string AppxBinaryName = "APPX";
        private readonly IWindowsModernApplicationService _windowsModernApplicationService;

        public GetAppDescriptionAppxXap(IWindowsModernApplicationService windowsModernApplicationService)
        {
            _windowsModernApplicationService = windowsModernApplicationService;
        }

        public FullApplicationDescription GetAppFullData(InputForFullDescription input)
        {
            if (input == null)
            {
                throw new ArgumentNullException();
            }
            // Only FilePath is read from the input; its Package and display-name fields play no
            // part in this engine.
            var encapsulatedApplicationInfo = _windowsModernApplicationService.GetApplicationDependencyDescriptor(input.FilePath);
            if (encapsulatedApplicationInfo != null)
            {
                // ApplicationType becomes 'Appx File' or 'Xap File' for those two types and the
                // enum member's name for any other type. BinaryName is 'APPX' only for Appx and
                // null otherwise. ApplicationId takes the descriptor's ApplicationFileName, while
                // AppId takes its ApplicationId.
                var fullAppDescription = new FullApplicationDescription
                {
                    FileInfo = new FileInfo
                    {
                        ApplicationName = encapsulatedApplicationInfo.Title,
                        ApplicationType =
                            encapsulatedApplicationInfo.FileType == EnterpriseAppFileType.AppxFile
                                ? AppxFile
                                : encapsulatedApplicationInfo.FileType == EnterpriseAppFileType.XapFile
                                    ? XapFile
                                    : encapsulatedApplicationInfo.FileType.ToString(),
                        Version = encapsulatedApplicationInfo.Version,
                        PackageFamilyName = encapsulatedApplicationInfo.PackageFamilyName,
                        PackageFullName = encapsulatedApplicationInfo.PackageFullName,
                        ApplicationId = encapsulatedApplicationInfo.ApplicationFileName,
                        AppId = encapsulatedApplicationInfo.ApplicationId
                    },
                    PublisherInfo = new PublisherInfo
                    {
                        ProductName = encapsulatedApplicationInfo.Name,
                        BinaryName = encapsulatedApplicationInfo.FileType == EnterpriseAppFileType.AppxFile
                                ? AppxBinaryName
                                : null,
                        Publisher = encapsulatedApplicationInfo.PublisherId
                    },
                    HashInfo = new HashInfo
                    {
                        Sha256Hash = null,
                        Sha1Hash = null
                    }
                };
                return fullAppDescription;
            }
            return null;
        }
    }
}
