using Dratavo.Utilities.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Dratavo.InfoExtraction.Data.DratavoTools;

namespace Dratavo.InfoExtraction.Data.ModernAppInfoExtractionLogic
{
    /// <summary>
    ///  Provides support for managing xAP packages for Windows 8 apps and for Windows Phone 8 apps.
    /// </summary>
    class XapEnterpriseApplication : EnterpriseApplicationBase
    {
        /// <summary>
        /// Instances are created only through the factory methods, which check the archive first.
        /// </summary>
        private XapEnterpriseApplication()
        {
        }

        override public EnterpriseApplicationInfo ApplicationInfo
        {
            get 
            {
                // The manifest is reparsed on every read, and ApplicationStream must be set
                // beforehand.
                return GetAppInfofromManifest();
            }
        }

        #region Constants

        /// <summary>
        /// app x manifest file name.
        /// </summary>
        private const string XapAppxManifest = "AppxManifest.xml";

        /// <summary>
        /// manifest file name, containing the xaml.
        /// </summary>
        private const string XapManifestFileName = "AppManifest.xaml";

        /// <summary>
        /// Name of the xap package manifest xml file.
        /// </summary>
        private const string XapWmAppManifestFileName = "WMAppManifest.xml";

        /// <summary>
        /// Name of the default icon file.
        /// </summary>
        private const string DefaultXapFileIconFile = "ApplicationIcon.png";

        /// <summary>
        /// file extension for the executable.
        /// </summary>
        private const string XapExecutableExtention = ".xap";

        /// <summary>
        /// Identity tag constant.
        /// </summary>
        private const string IdentityTag = "Identity";

        /// <summary>
        /// File Icon Constant.
        /// </summary>
        private const string IconPathTagName = "IconPath";

        /// <summary>
        /// Deployment parts tag constant.
        /// </summary>
        private const string XapManifestFileDeploymentTag = "Deployment.Parts";

        /// <summary>
        /// App tag constant of the xap package manifest.
        /// </summary>
        private const string XapWmAppManifestFileAppTag = "App";

        /// <summary>
        /// Title constant.
        /// </summary>
        private const string TitleAttribute = "Title";

        /// <summary>
        /// Author constant
        /// </summary>
        private const string AuthorAttribute = "Author";

        /// <summary>
        /// Publisher Constant.
        /// </summary>
        private const string PublisherAttribute = "Publisher";

        /// <summary>
        /// Product ID constant.
        /// </summary>
        private const string ProductIdAttribute = "ProductID";

        /// <summary>
        /// Publisher ID constant.
        /// </summary>
        private const string PublisherIdAttribute = "PublisherID";

        /// <summary>
        /// Description constant.
        /// </summary>
        private const string DescriptionAttribute = "Description";

        /// <summary>
        /// Genre Constant
        /// </summary>
        private const string GenreAttribute = "Genre";

        /// <summary>
        /// Version Constant.
        /// </summary>
        private const string VersionAttribute = "Version";

        /// <summary>
        /// RuntimeType Constant.
        /// </summary>
        private const string RuntimeTypeAttribute = "RuntimeType";

        /// <summary>
        /// Source attribute constant.
        /// </summary>
        private const string XapManifestFileSourceAttribute = "Source";

        /// <summary>
        /// File processor architecture.
        /// </summary>
        private const string ProcessorArchitecture = "ProcessorArchitecture";
        #endregion

        /// <summary>
        /// Determines whether the specified file path is xap application or not.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>
        /// 	<c>true</c> if [is file xap application] [the specified file path]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsFileXapApplication(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return false;
            }

            using (var fileDataStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return IsFileXapApplication(fileDataStream);
            }
        }

        /// <summary>
        /// Determines whether the specified file data steam is xap application or not.
        /// </summary>
        /// <param name="fileDataStream">The file data stream.</param>
        /// <returns>
        /// 	<c>true</c> if [is file xap application] [the specified file data stream]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsFileXapApplication(Stream fileDataStream)
        {
            // This matches any entry whose path ends with WMAppManifest.xml, so a nested copy also
            // counts.
            return fileDataStream != null && ZipArchiveHelper.IsFilePresentInZip(fileDataStream, XapWmAppManifestFileName);
        }

        /// <summary>
        /// Gets a application descriptor object given the enterprise application package file path
        /// </summary>
        /// <param name="filePath">path of the xap file </param>
        /// <returns>EnterpriseApplication object</returns>
        public static IEnterpriseApplication CreateFromFile(string filePath)
        {
            if (!IsFileXapApplication(filePath))
            {
                return null;
            }

            return new XapEnterpriseApplication();
        }

        /// <summary>
        /// Gets a application descriptor object given the enterprise application package file path
        /// </summary>
        /// <param name="fileDataStream">file stream of the xap file </param>
        /// <returns>EnterpriseApplication object</returns>
        public static IEnterpriseApplication CreateFromStream(Stream fileDataStream)
        {
            if (!IsFileXapApplication(fileDataStream))
            {
                return null;
            }

            return new XapEnterpriseApplication();
        }

        /// <summary>
        /// Determines whether [is xap user emterprise application signed].
        /// </summary>
        /// <returns></returns>
        public override bool ValidateApplicationSymantecSigned()
        {
            // A missing or unreadable signature throws rather than returning false.
            return ValidateSymantecIssuer(GetXapCertificateFromSignature());
        }

        /// <summary>
        /// Check whether application is signed by Microsoft
        /// </summary>
        /// <returns></returns>
        public override bool ValidateApplicationMicrosoftSigned()
        {
            // Always throws, so the dependency fallback must never be reached for XAP packages.
            throw new InvalidOperationException("XAP user applications should not be Microsoft signed");
        }
        
        /// <summary>
        /// Validates the application.
        /// 1. Validates the xap signature against the validation certificates. 
        /// 2. Validate the signature matches the signer of one of the executables inside the package.
        /// </summary>
        /// <param name="validationCertificates">The validation certificate list.</param>
        /// <returns>True if the application is valid, otherwise false</returns>
        public override bool ValidateApplication(IEnumerable<X509Certificate2> validationCertificates)
        {
            var xapCertificates = GetXapCertificateFromSignature();
            var certCollection = validationCertificates as IList<X509Certificate2> ?? validationCertificates.ToList();
            // The package signature is checked first; executables are checked only when that
            // passes.
            if (xapCertificates == null || !ValidateCertificates(xapCertificates, certCollection))
            {
                return false;
            }

            var executableList = GetExecutableNamesFromXaml();
            // A package with no executable entries in its deployment list fails validation.
            if (executableList == null || !executableList.Any() || !ValidateExecutables(executableList, certCollection))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Extracts the icon from the xap.
        /// </summary>
        /// <param name="stream">The xap file stream.</param>
        /// <param name="iconPath">Icon path.</param>
        /// <returns>Application icon object.</returns>
        private static Stream ExtractIcon(Stream stream, string iconPath)
        {
            try
            {
                // A missing icon entry yields an empty stream, not null. Null is returned only
                // when ZipArchiveException is caught.
                var iconFileStream = ZipArchiveHelper.ExtractFileFromZip(stream, iconPath);
                return iconFileStream;
            }
            catch (ZipArchiveException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the XAP user application certificates.
        /// </summary>
        /// <returns>Application certificates from the user application.</returns>
        private IList<X509Certificate2> GetXapCertificateFromSignature()
        {
            IList<X509Certificate2> signerCertificates;
            // The signature API reads a file path and apparently relies on the .xap extension, so
            // the package is copied to a temp path with that extension added.
            var tempFile = Path.GetTempFileName();
            var appx = tempFile + XapExecutableExtention;
            try
            {
                // Earlier reads leave the stream position at the end, so it is rewound before
                // copying.
                ApplicationStream.Position = 0;
                using (Stream destination = File.OpenWrite(appx))
                {
                    ApplicationStream.CopyTo(destination);
                }

                signerCertificates = SipUtils.SipValidateAndGetCertificates(null, appx);
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                throw new FileErrorException(e.Message, e);
            }
            catch (IOException e)
            {
                throw new FileErrorException(e.Message, e);
            }
            finally
            {
                // Both files are deleted: the extension-less temp file that GetTempFileName
                // created and the .xap copy.
                File.Delete(appx);
                File.Delete(tempFile);
            }

            if (signerCertificates == null)
            {
                // A null result from the signature helper means no signature or no certificates
                // were found.
                throw new FileNotTrustedException();
            }

            return signerCertificates;
        }

        /// <summary>
        /// Executables inside the xap.
        /// </summary>
        /// <returns>Executable list</returns>
        private List<string> GetExecutableNamesFromXaml()
        {
            var xapExecutableList = new List<string>();

            var xapAppManifestXml = new XmlDocument { XmlResolver = null };
            using (var xapManifestStream = ZipArchiveHelper.ExtractFileFromZip(ApplicationStream, XapManifestFileName))
            {
                // ExtractFileFromZip returns an empty stream for a missing entry, so loading then
                // fails with XmlException rather than reaching this null branch.
                if (xapManifestStream == null)
                {
                    return null;
                }

                xapAppManifestXml.Load(xapManifestStream);
            }

            // Only the first Deployment.Parts element is read.
            var xapDeploymentNode = xapAppManifestXml.GetElementsByTagName(XapManifestFileDeploymentTag).Item(0);
            if (xapDeploymentNode == null)
            {
                return null;
            }

            foreach (var xapPartItem in xapDeploymentNode.ChildNodes.Cast<XmlNode>())
            {
                // Text and comment child nodes have no attributes and are skipped.
                if (xapPartItem.Attributes == null)
                {
                    continue;
                }

                var attributeValue = xapPartItem.Attributes[XapManifestFileSourceAttribute];
                if (attributeValue != null && !string.IsNullOrEmpty(attributeValue.Value))
                {
                    xapExecutableList.Add(attributeValue.Value);
                }
            }

            return xapExecutableList;
        }

        /// <summary>
        /// Gets the app info from manifest item.
        /// </summary>
        /// <returns>EnterpriseApplicationInfo object containing the application info.</returns>
        private EnterpriseApplicationInfo GetAppInfofromManifest()
        {
            var appInfo = new EnterpriseApplicationInfo { FileType = EnterpriseAppFileType.XapFile };

            //Getting manifest
            try
            {
                // A null XmlResolver stops external entities and DTDs from being fetched while the
                // manifest is parsed.
                var wmManifestXml = new XmlDocument { XmlResolver = null };

                using (var xapManifestStream = ZipArchiveHelper.ExtractFileFromZip(ApplicationStream, XapWmAppManifestFileName))
                {
                    wmManifestXml.Load(xapManifestStream);
                }

                var appTag = wmManifestXml.GetElementsByTagName(XapWmAppManifestFileAppTag).Item(0) as XmlElement;

                Func<string, string> getStringAttrib = attrib =>
                {
                    if (appTag != null)
                    {
                        // A missing attribute on App yields an empty string.
                        return appTag.Attributes[attrib]?.Value.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
                    }
                    else
                    {
                        return string.Empty;
                    }
                };

                appInfo.Title = getStringAttrib(TitleAttribute);
                appInfo.Author = getStringAttrib(AuthorAttribute);
                appInfo.Publisher = getStringAttrib(PublisherAttribute);
                var strProductId = getStringAttrib(ProductIdAttribute);
                // An unparsable ProductID becomes Guid.Empty instead of failing.
                appInfo.ProductId = Guid.TryParse(strProductId, out var productId) ? productId : Guid.Empty;
                appInfo.PublisherId = getStringAttrib(PublisherIdAttribute);
                appInfo.Description = getStringAttrib(DescriptionAttribute);
                appInfo.Genre = getStringAttrib(GenreAttribute);
                appInfo.Version = getStringAttrib(VersionAttribute);
                appInfo.RuntimeType = getStringAttrib(RuntimeTypeAttribute);

                // Size is the length of the whole package stream, not of any one entry.
                appInfo.Size = ApplicationStream.Length;

                if (appTag != null)
                {
                    var applicationIconNode = appTag.SelectSingleNode(IconPathTagName);
                    // When there is no IconPath child, the default icon name is used.
                    appInfo.ApplicationIcon = ExtractIcon(ApplicationStream, (applicationIconNode == null) ? DefaultXapFileIconFile : applicationIconNode.InnerText);
                }
            }
            catch (ZipArchiveException e)
            {
                throw new FileErrorException(e.Message, e);
            }
            catch (XmlException e)
            {
                throw new FileErrorException(e.Message, e);
            }

            //Getting processor architecture
            try
            {
                var appxAppManifestXml = new XmlDocument { XmlResolver = null };
                using (var xapAppxManifestStream = ZipArchiveHelper.ExtractFileFromZip(ApplicationStream, XapAppxManifest))
                {
                    // The AppxManifest is optional for XAP packages; without it the architecture
                    // stays unset.
                    if (xapAppxManifestStream == null || xapAppxManifestStream.Length == 0)
                    {
                        return appInfo;
                    }

                    appxAppManifestXml.Load(xapAppxManifestStream);
                }

                var attributeList = appxAppManifestXml.GetTagAttributes(IdentityTag);
                // A missing Identity attribute leaves the default value, which the engine replaces
                // with "arm" if the value is blank.
                appInfo.ProcessorArchitecture = attributeList.GetValueOrDefault(ProcessorArchitecture);
            }
            catch (ZipArchiveException e)
            {
                throw new FileErrorException(e.Message, e);
            }
            catch (XmlException e)
            {
                throw new FileErrorException(e.Message, e);
            }

            return appInfo;
        }
    }
}
