namespace Dratavo.InfoExtraction.Data.ModernAppInfoExtractionLogic
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Security.Cryptography.Pkcs;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml;

    using Dratavo.Utilities.Extensions;

    /// <summary>
    /// Class to extract Enterprise Application ifo (APPX)
    /// </summary>
    internal class AppxEnterpriseApplication : EnterpriseApplicationBase
    {
        #region Constants

        /// <summary>
        /// Name of the signature file in XappPackage.
        /// </summary>
        private const string SignatureFile = "AppxSignature.p7x";

        /// <summary>
        /// Appx manifest file name.
        /// </summary>
        private const string AppxManifestFileName = "AppxManifest.xml";

        /// <summary>
        /// The appx mdi file list manifest file name.
        /// </summary>
        private const string AppxMdiFileListFileName = "MDILFileList.xml";

        /// <summary>
        /// Manifest tag name for path to Icon
        /// </summary>
        private const string IconPathTag = "Logo";

        /// <summary>
        /// Manifest tag name for VisualElements Node
        /// </summary>
        private const string VisualElementsTag = "VisualElements";

        /// <summary>
        /// Manifest tag name for Identity Node
        /// </summary>
        private const string FileIdentityTag = "Identity";

        /// <summary>
        /// The meta data tag.
        /// </summary>
        private const string MetaDataTag = "build:Metadata";

        /// <summary>
        /// Manifest tag name for Files Node
        /// </summary>
        private const string FilesTag = "Files";

        /// <summary>
        /// Manifest tag name for Properties Node
        /// </summary>
        private const string AppxPropertiesTag = "Properties";

        /// <summary>
        /// Manifest tag name for Prerequisites node
        /// </summary>
        private const string Prerequisites = "Prerequisites";

        /// <summary>
        /// Manifest tag name for Dependencies node
        /// </summary>
        private const string Dependencies = "Dependencies";

        /// <summary>
        /// Manifest tag name for Capabilities node
        /// </summary>
        private const string Capabilities = "Capabilities";

        /// <summary>
        /// Manifest tag name for PackageDependency node
        /// </summary>
        private const string PackageDependency = "PackageDependency";

        /// <summary>
        /// Manifest tag name for TargetDeviceFamily node
        /// </summary>
        private const string TargetDeviceFamily = "TargetDeviceFamily";

        /// <summary>
        /// The enterprise data policy capability name.
        /// </summary>
        private const string EnterpriseDataPolicyCapabilityName = "enterpriseDataPolicy";

        /// <summary>
        /// The capability attribute name.
        /// </summary>
        private const string CapabilityAttributeName = "Name";

        /// <summary>
        /// The title property.
        /// </summary>
        private const string TitleProperty = "DisplayName";

        /// <summary>
        /// The publisher property.
        /// </summary>
        private const string PublisherProperty = "PublisherDisplayName";

        /// <summary>
        /// The os min version.
        /// </summary>
        private const string OsMinVersion = "OSMinVersion";

        /// <summary>
        /// The Package Name
        /// </summary>
        private const string IdentityNameAttribute = "Name";

        /// <summary>
        /// The Package Publisher
        /// </summary>
        private const string IdentityPublisherAttribute = "Publisher";

        /// <summary>
        /// The processor architecture
        /// </summary>
        private const string IdentityProcessorArchitectureAttribute = "ProcessorArchitecture";

        /// <summary>
        /// The Package Version
        /// </summary>
        private const string IdentityVersionAttribute = "Version";

        /// <summary>
        /// The Resource Id
        /// </summary>
        private const string IdentityResourceIdAttribute = "ResourceId";

        /// <summary>
        /// The product id attribute
        /// </summary>
        private const string ProductIdAttribute = "PhoneProductId";

        /// <summary>
        /// The publisher id attribute
        /// </summary>
        private const string PublisherIdAttribute = "PhonePublisherId";

        /// <summary>
        /// The description attribute
        /// </summary>
        private const string DescriptionAttribute = "Description";

        /// <summary>
        /// The phone identity attribute
        /// </summary>
        private const string PhoneIdentityAttribute = "PhoneIdentity";

        /// <summary>
        /// The value attribute
        /// </summary>
        private const string ValueAttribute = "Value";

        /// <summary>
        /// The target framework moniker
        /// </summary>
        private const string TargetFrameworkMoniker = "TargetFrameworkMoniker";

        /// <summary>
        /// Name of the Package dependency.
        /// </summary>
        private const string DependencyName = "Name";

        /// <summary>
        /// The dependency publisher.
        /// </summary>
        private const string DependencyPublisher = "Publisher";

        /// <summary>
        /// Minimum version of the package dependecy.
        /// </summary>
        private const string DependencyMinVersion = "MinVersion";
        #endregion Constants

        #region Constructor and destructor

        /// <summary>
        /// Private constructor. Use factory methods to create EnterpriseAppxApplication objects.
        /// </summary>
        private AppxEnterpriseApplication()
        {
        }
        #endregion Constructor and destructor

        /// <summary>
        /// Gets the EnterpriseApplication Information.
        /// </summary>
        public override EnterpriseApplicationInfo ApplicationInfo
        {
            get
            {
                // The manifest is parsed again on every read of this property, so each read
                // returns a new object with a new icon stream.
                return GetAppInfofromManifest();
            }
        }

        /// <summary>
        /// Determines whether the file is an issuer and if so create a EnterpriseAppXApplication logic.
        /// </summary>
        /// <param name="filePath">The issuer application path.</param>
        /// <returns></returns>
        public static bool IsFileAppxApplication(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath)) return false;
            using (var dataStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return IsFileAppxApplication(dataStream);
            }
        }

        /// <summary>
        /// Determines whether the file is an issuer and if so create a EnterpriseAppXApplication logic.
        /// </summary>
        /// <param name="fileDataStream">File Data.</param>
        /// <returns></returns>
        public static bool IsFileAppxApplication(Stream fileDataStream)
        {
            // A stream counts as an APPX package only when it is a zip holding a manifest at the
            // expected name.
            return fileDataStream != null && ZipArchiveHelper.IsFilePresentInZip(fileDataStream, AppxManifestFileName);
        }

        /// <summary>
        /// Creates the EnterpriseAppXApplication logic from the file. If there are any issues creating the issuer application logic like no permissions, non existance then null is returned
        /// </summary>
        /// <param name="name">The issuer application path.</param>
        public static IEnterpriseApplication CreateFromFile(string name)
        {
            return IsFileAppxApplication(name) ? new AppxEnterpriseApplication() : null;
        }

        /// <summary>
        /// Creates the logic class from the stream.
        /// </summary>
        /// <param name="fileDataStream">Stream of the data</param>
        public static IEnterpriseApplication CreateFromStream(Stream fileDataStream)
        {
            return IsFileAppxApplication(fileDataStream) ? new AppxEnterpriseApplication() : null;
        }

        /// <summary>
        /// Validates if the application is Symantec signed.
        /// </summary>
        /// <returns>Returns <c>true</c> if the application is Symantec signed, else <c>false</c>.</returns>
        public override bool ValidateApplicationSymantecSigned()
        {
            IList<X509Certificate2> applicationCertificates = GetAppxCertificatesFromSignature();
            return ValidateSymantecIssuer(applicationCertificates);
        }

        /// <summary>
        /// Validates if the application is Microsoft signed.
        /// </summary>
        /// <returns>
        /// Returns <c>true</c> if the application is Microsoft signed, else <c>false</c>.
        /// </returns>
        public override bool ValidateApplicationMicrosoftSigned()
        {
            IList<X509Certificate2> applicationCertificates = GetAppxCertificatesFromSignature();
            return ValidateMicrosoftIssuer(applicationCertificates);
        }

        /// <summary>
        /// Validate the certificates from the list.
        /// Based on:.
        /// https://msdn.microsoft.com/library/windows/apps/dn706237.aspx
        /// </summary>
        /// <param name="validationCertificates">The validation certificates.</param>
        /// <returns>
        /// Boolean value specifying whether the certificates are valid or not
        /// </returns>
        public override bool ValidateApplication(IEnumerable<X509Certificate2> validationCertificates)
        {
            IList<X509Certificate2> applicationCertificates = GetAppxCertificatesFromSignature();

            // Certificate validation must pass before any payload check is made.
            if (applicationCertificates == null || !ValidateCertificates(applicationCertificates, validationCertificates))
            {
                return false;
            }

            IList<string> executableList = GetExecutableNamesFromXaml();
            // A package with no MDIL file list passes once its certificates validate.
            if (executableList == null)
            {
                return true;
            }

            // A file list with no entries fails; otherwise every listed file must be present with
            // a non-zero length.
            return executableList.Any() && executableList.All(ValidateExe);
        }

        /// <summary>
        /// Extracts the icon.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="iconPath">The icon path.</param>
        /// <returns>Extracted icon stream.</returns>
        private static Stream ExtractIcon(Stream stream, string iconPath)
        {
            try
            {
                // Backslash need to be replaced because xml string resolves backslash differently
                iconPath = iconPath.Replace(@"\", @"\/");

                // RegEx requires ".png" to be replaced with regex string "\..*png" because a file could exist as "filename.scale-100.png" or "filename.target-16.png".
                iconPath = iconPath.Replace(@".png", @"\..*png");
                var iconStream = ZipArchiveHelper.ExtractFileFromZip(stream, iconPath, true);
                return iconStream;
            }
            catch (ZipArchiveException)
            {
                // It is not important if we fail to get the icon stream. So return null.
                return null;
            }
        }

        /// <summary>
        /// Validates the EXE.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        private bool ValidateExe(string fileName)
        {
            // Listed names may start with a backslash, which is trimmed so they match zip entry
            // paths.
            using (var exeFileStream = ZipArchiveHelper.ExtractFileFromZip(ApplicationStream, fileName.TrimStart('\\')))
            {
                return exeFileStream.Length > 0;
            }
        }

        /// <summary>
        /// Gets the executable names from the payload files.
        /// </summary>
        /// <returns></returns>
        private IList<string> GetExecutableNamesFromXaml()
        {
            var executableNames = new List<string>();
            var xmlDoc = new XmlDocument { XmlResolver = null };

            try
            {
                using (Stream stream = ZipArchiveHelper.ExtractFileFromZip(ApplicationStream, AppxMdiFileListFileName))
                {
                    // A missing or empty list gives null, which ValidateApplication treats
                    // differently from an empty list.
                    if (stream == null || stream.Length == 0)
                    {
                        return null;
                    }

                    xmlDoc.Load(stream);
                }

                IList<XmlNode> filesNodeList = xmlDoc.GetTagSubNodes(FilesTag);
                // Each child text of the first Files element is taken as a file name.
                executableNames.AddRange(filesNodeList.Select(app => app.InnerText));
            }
            catch (ZipArchiveException exception)
            {
                throw new FileErrorException(exception.Message, exception);
            }
            catch (XmlException exception)
            {
                throw new FileErrorException(exception.Message, exception);
            }
            catch (Exception exception)
            {
                // Every failure reaches the caller as FileErrorException, so callers handle one
                // exception type.
                throw new FileErrorException(exception.Message, exception);
            }

            return executableNames;
        }

        /// <summary>
        /// Gets the certificates from signature.
        /// </summary>
        /// <returns></returns>
        private IList<X509Certificate2> GetAppxCertificatesFromSignature()
        {
            var certificates = new List<X509Certificate2>();
            try
            {
                using (Stream appxSignatureDataStream = ZipArchiveHelper.ExtractFileFromZip(ApplicationStream, SignatureFile))
                {
                    // A package with no signature file gives an empty certificate list, not null.
                    if (appxSignatureDataStream == null || appxSignatureDataStream.Length == 0)
                    {
                        return certificates;
                    }

                    var appxSignatureFileData = new byte[appxSignatureDataStream.Length];
                    appxSignatureDataStream.Read(appxSignatureFileData, 0, (int)appxSignatureDataStream.Length);

                    // Ignoring the fist 4 bytes as it is not a valid certificate. The certificate start from 5th byte.
                    // http://blogs.msdn.com/b/windows_store/archive/2013/01/14/making-a-package-publishercertificate-match-the-publisher-in-the-package-manifest.aspx.
                    var signatureData = appxSignatureFileData.Skip(4).ToArray();
                    var signedCms = new SignedCms();
                    signedCms.Decode(signatureData);
                    // Passing true checks only the signature value, not the certificate chain;
                    // chain checks are left to the validation methods.
                    signedCms.CheckSignature(true);

                    certificates.AddRange(signedCms.Certificates.Cast<X509Certificate2>());
                }
            }
            catch (ZipArchiveException exception)
            {
                throw new FileErrorException(exception.Message, exception);
            }
            catch (CryptographicException exception)
            {
                // A signature that cannot be decoded or does not verify is reported as
                // FileNotTrustedException rather than as a file error.
                throw new FileNotTrustedException(exception.Message, exception);
            }
            catch (Exception exception)
            {
                throw new FileErrorException(exception.Message, exception);
            }

            return certificates;
        }

        /// <summary>
        /// Gets the Application Information from Manifest.
        /// </summary>
        /// <returns>EnterpriseApplicationInfo Object</returns>
        private EnterpriseApplicationInfo GetAppInfofromManifest()
        {
            var enterpriseApplicationInfo = new EnterpriseApplicationInfo { FileType = EnterpriseAppFileType.AppxFile };

            try
            {
                var xmlDoc = new XmlDocument { XmlResolver = null };
                Stream stream = ZipArchiveHelper.ExtractFileFromZip(ApplicationStream, AppxManifestFileName);
                xmlDoc.Load(stream);

                // Retrieve Application Content Information from Identity
                Dictionary<string, string> fileIdentities = xmlDoc.GetTagAttributes(FileIdentityTag);
                enterpriseApplicationInfo.Version = fileIdentities.GetValueOrDefault(IdentityVersionAttribute);
                enterpriseApplicationInfo.Name = fileIdentities.GetValueOrDefault(IdentityNameAttribute);
                enterpriseApplicationInfo.ProcessorArchitecture = fileIdentities.GetValueOrDefault(IdentityProcessorArchitectureAttribute);
                enterpriseApplicationInfo.PublisherId = fileIdentities.GetValueOrDefault(IdentityPublisherAttribute);
                enterpriseApplicationInfo.ResourceId = fileIdentities.GetValueOrDefault(IdentityResourceIdAttribute);

                // The full and family names use the Identity publisher as read here, before any
                // PhoneIdentity fallback below changes PublisherId.
                enterpriseApplicationInfo.PackageFullName = AppxPackageInformationHelper.GeneratePackageFullName(enterpriseApplicationInfo.Name,
                    enterpriseApplicationInfo.ProcessorArchitecture,
                    enterpriseApplicationInfo.PublisherId,
                    enterpriseApplicationInfo.Version,
                    enterpriseApplicationInfo.ResourceId,
                    false);

                enterpriseApplicationInfo.PackageFamilyName = AppxPackageInformationHelper.GeneratePackageFamilyName(
                    enterpriseApplicationInfo.Name,
                    enterpriseApplicationInfo.PublisherId);

                // Retrieve Application Content Information from Property
                Dictionary<string, string> tagProperties = xmlDoc.GetTagSubNodes(AppxPropertiesTag)
                    .ToDictionary(e => e.Name, e => e.InnerText);
                // ToDictionary above throws when two Properties children share a name; that ends
                // up as a FileErrorException.
                enterpriseApplicationInfo.Title = tagProperties.GetValueOrDefault(TitleProperty);
                enterpriseApplicationInfo.Publisher = tagProperties.GetValueOrDefault(PublisherProperty);
                enterpriseApplicationInfo.Author = enterpriseApplicationInfo.Publisher;

                // Retrieve Application Logo from manifest
                var tagIcon = tagProperties.GetValueOrDefault(IconPathTag);
                // A zip error while extracting the icon gives null, so a missing icon does not
                // fail the extraction.
                Stream iconStream = ExtractIcon(ApplicationStream, tagIcon);
                enterpriseApplicationInfo.ApplicationIcon = iconStream != null && iconStream.Length > 0 ? iconStream : null;

                if (xmlDoc.IsSubNodePresent(Prerequisites))
                {
                    // Retrieve OS Version from Prerequisites
                    Dictionary<string, string> tagPrerequisites = xmlDoc.GetTagSubNodes(Prerequisites)
                        .ToDictionary(e => e.Name, e => e.InnerText);
                    // This value is overwritten below when Dependencies holds a
                    // TargetDeviceFamily.
                    enterpriseApplicationInfo.OsMinVersion = tagPrerequisites.GetValueOrDefault(OsMinVersion);
                }

                if (xmlDoc.IsSubNodePresent(Capabilities))
                {
                    var capabilities = xmlDoc.GetTagSubNodes(Capabilities);
                    if (capabilities.Any())
                    {
                        foreach (XmlNode capabilityNode in capabilities)
                        {
                            if (capabilityNode.Attributes != null)
                            {
                                XmlAttribute capabilityNameAttribute = capabilityNode.Attributes[CapabilityAttributeName];
                                // The name is compared ignoring case; any matching capability sets
                                // the flag, and it is never cleared.
                                if (capabilityNameAttribute != null && capabilityNameAttribute.InnerText.Equals(EnterpriseDataPolicyCapabilityName, StringComparison.OrdinalIgnoreCase))
                                {
                                    // Enterprise Data Policy feature is enabled only if enterpriseDataPolicy capability name is set.
                                    enterpriseApplicationInfo.IsEnlightened = true;
                                }
                            }
                        }
                    }
                }

                if (xmlDoc.IsSubNodePresent(Dependencies))
                {
                    var packageDependencies = xmlDoc.GetTagSubNodes(Dependencies).Where(e => e.Name.Equals(PackageDependency, StringComparison.OrdinalIgnoreCase)).ToList();
                    if (packageDependencies.Any())
                    {
                        var dependencies = new List<EnterpriseAppDependency>();
                        foreach (XmlNode packageDependencyNode in packageDependencies)
                        {
                            if (packageDependencyNode.Attributes != null)
                            {
                                // Name and MinVersion attributes are required here; Publisher may
                                // be missing and then becomes null.
                                var dependencyName = packageDependencyNode.Attributes[DependencyName].InnerText;
                                var dependencyMinVersion = packageDependencyNode.Attributes[DependencyMinVersion].InnerText;
                                dependencies.Add(new EnterpriseAppDependency()
                                {
                                    MinVersion = dependencyMinVersion,
                                    Name = dependencyName,
                                    PublisherId = packageDependencyNode.Attributes[DependencyPublisher] != null ? packageDependencyNode.Attributes[DependencyPublisher].InnerText : null
                                });
                            }
                        }
                        enterpriseApplicationInfo.Dependencies = dependencies;
                    }

                    // Retrieve Platform Information from Dependencies
                    var platformDetails = xmlDoc.GetTagSubNodes(Dependencies).Where(e => e.Name
                        .Equals(TargetDeviceFamily, StringComparison.OrdinalIgnoreCase)).ToList();
                    if (platformDetails.Any())
                    {
                        // Only the first TargetDeviceFamily is used, and its MinVersion replaces
                        // the OS minimum from Prerequisites.
                        var tagName = platformDetails.First().Attributes["Name"].InnerText;
                        var tagMinVersion = platformDetails.First().Attributes[DependencyMinVersion].InnerText;

                        // Only "Windows.Universal" is compared ignoring case; the other family
                        // names must match exactly or the platform stays unset.
                        if (tagName.Equals("Windows.Universal", StringComparison.OrdinalIgnoreCase))
                        {
                            enterpriseApplicationInfo.TargetPlatformType = PlatformTypes.WindowsUniversal;
                        }
                        else if (tagName.Equals("Windows.Mobile"))
                        {
                            enterpriseApplicationInfo.TargetPlatformType = PlatformTypes.WindowsMobile;
                        }
                        else if (tagName.Equals("Windows.Desktop"))
                        {
                            enterpriseApplicationInfo.TargetPlatformType = PlatformTypes.WindowsDesktop;
                        }
                        else if (tagName.Equals("Windows.Team"))
                        {
                            enterpriseApplicationInfo.TargetPlatformType = PlatformTypes.WindowsTeam;
                        }

                        enterpriseApplicationInfo.OsMinVersion = tagMinVersion;
                    }
                }

                if (xmlDoc.IsSubNodePresent(PhoneIdentityAttribute))
                {
                    // Retrieve Info related to only Windows 8.x Apps
                    Dictionary<string, string> tagPropertiesWindowsPhone =
                        xmlDoc.GetTagAttributes(PhoneIdentityAttribute);
                    var productId = tagPropertiesWindowsPhone.GetValueOrDefault(ProductIdAttribute);

                    // If successful, member is set to productId. Otherwise, Guid.Empty.
                    enterpriseApplicationInfo.ProductId = Guid.TryParse(productId, out var productGuid) ? productGuid : Guid.Empty;

                    // If publisher id is found from identity then the attribute from phoneidentity is not used
                    if (string.IsNullOrWhiteSpace(enterpriseApplicationInfo.PublisherId))
                    {
                        enterpriseApplicationInfo.PublisherId = tagPropertiesWindowsPhone.GetValueOrDefault(PublisherIdAttribute);

                    }
                    // A device family found above takes priority; PhoneIdentity sets the platform
                    // only when none was set.
                    if (enterpriseApplicationInfo.TargetPlatformType == PlatformTypes.None)
                    {
                        enterpriseApplicationInfo.TargetPlatformType = PlatformTypes.WindowsPhone8x;
                    }
                }
                else if (enterpriseApplicationInfo.TargetPlatformType == PlatformTypes.None)
                {
                    // A manifest with neither a device family nor PhoneIdentity is treated as a
                    // Windows 8.x app.
                    enterpriseApplicationInfo.TargetPlatformType = PlatformTypes.Windows8x;
                }

                // Retrieve Description from Visual Elements node
                Dictionary<string, string> visualElements = xmlDoc.GetTagAttributes(VisualElementsTag);
                enterpriseApplicationInfo.Description = visualElements.GetValueOrDefault(DescriptionAttribute);

                if (xmlDoc.IsSubNodePresent(MetaDataTag))
                {
                    // Extracting meta information from package
                    Dictionary<string, string> buildMetadataInfo = xmlDoc.GetTagSubNodes(MetaDataTag, null).ToDictionary(n => n.Attributes?["Name"].Value,
                        n => n.Attributes == null ? null : (n.Attributes[IdentityVersionAttribute] ?? n.Attributes[ValueAttribute]).Value);

                    enterpriseApplicationInfo.RuntimeType = buildMetadataInfo.GetValueOrDefault(TargetFrameworkMoniker);
                }

                // Retrieve Package Size
                enterpriseApplicationInfo.Size = ApplicationStream.Length;

                // Genre is Not available in the case of Appx box. Lets send default value.
                enterpriseApplicationInfo.Genre = string.Empty;

                enterpriseApplicationInfo.ApplicationId = Engines.AppxManifest.FromStream(stream).AppId;
            }
            catch (ZipArchiveException exception)
            {
                throw new FileErrorException(exception.Message, exception);
            }
            catch (XmlException exception)
            {
                throw new FileErrorException(exception.Message, exception);
            }
            catch (Exception exception)
            {
                throw new FileErrorException(exception.Message, exception);
            }

            return enterpriseApplicationInfo;
        }
    }
}
