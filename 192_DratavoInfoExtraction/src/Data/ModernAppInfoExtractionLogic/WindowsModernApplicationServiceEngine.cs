using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dratavo.InfoExtraction.Data.DratavoTools;
using Dratavo.Utilities.Extensions;

namespace Dratavo.InfoExtraction.Data.ModernAppInfoExtractionLogic
{
    /// <summary>
    /// Entry point for reading package details; the file type is detected from archive contents,
    /// not from the file extension, and XAP detection is tried before APPX.
    /// </summary>
    public class WindowsModernApplicationServiceEngine : IWindowsModernApplicationService
    {
        #region Public Methods

        /// <summary>
        /// Gets information about the given application
        /// </summary>
        /// <param name="filePath">Path of the application package file</param>
        /// <returns> Info about the specified app</returns>
        public EnterpriseApplicationInfo GetApplicationDescriptor(string filePath)
        {
            // Non-dependency packages must pass the signer check with no fallback.
            return GetApplicationDescriptorAndValidateSigners(filePath, false);
        }

        /// <summary>
        /// Gets information about the given application dependency
        /// </summary>
        /// <param name="filePath">Path of the dependency file</param>
        /// <returns> Info about the specified app</returns>
        public EnterpriseApplicationInfo GetApplicationDependencyDescriptor(string filePath)
        {
            // Dependencies may fall back to a Microsoft signature when the other signer check
            // fails.
            return GetApplicationDescriptorAndValidateSigners(filePath, true);
        }

        /// <summary>
        /// Check if the file is valid dependency
        /// </summary>
        /// <param name="dependencies">A list of dependencies to verify</param>
        /// <param name="filePath">File path to check</param>
        /// <param name="architecture">Architecture to verify</param>
        /// <returns>Flag indicating whether the file valid</returns>
        public bool IsDependencyValid(IEnumerable<EnterpriseAppDependency> dependencies, string filePath, string architecture)
        {
            // Throws rather than returning false when the path is blank or the list is null or
            // empty, because the index lookup validates first.
            return GetDependencyIndex(dependencies, filePath, architecture) != -1;
        }

        /// <summary>
        /// Update the dependency (currently only works for removing the package)
        /// </summary>
        /// <param name="dependencies">A list of dependencies to search through</param>
        /// <param name="filePath">The file path of the dependency to search for</param>
        /// <param name="architecture">Architecture to look for</param>
        /// <returns>The updated dependency list</returns>
        public IEnumerable<EnterpriseAppDependency> UpdateDependenciesList(IEnumerable<EnterpriseAppDependency> dependencies, string filePath, string architecture)
        {
            // An IList passed in is changed in place and returned, so the caller's list loses the
            // entry; any other enumerable is copied first and left as it was.
            var depList = dependencies as IList<EnterpriseAppDependency> ?? dependencies.ToList();
            var index = GetDependencyIndex(depList, filePath, architecture);
            if (index == -1)
            {
                throw new InvalidOperationException("File is not a valid dependency");
            }
            // Only the first matching entry is removed, even when several dependencies would
            // match.
            depList.RemoveAt(index);
            return depList;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Major OS version from which the signer check no longer applies.
        /// </summary>
        private const int UapApplicationOsMinMajorVersion = 10;

        /// <summary>
        /// Gets application descriptor and Validates the signers chain
        /// </summary>
        /// <param name="filePath">app Package File path.</param>
        /// <param name="isDependency">is Program dependency</param>
        /// <returns>EnterpriseApplicationInfo object containing the application info.</returns>
        private static EnterpriseApplicationInfo GetApplicationDescriptorAndValidateSigners(string filePath, bool isDependency)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new NotSupportedException("No filename present");
            }

            // Throws NotSupportedException for anything that is neither XAP nor APPX, so the
            // default branch below is reached only for other enum values.
            var fileType = GetApplicationFileType(filePath);

            switch (fileType)
            {
                case EnterpriseAppFileType.AppxFile:
                    // Only APPX packages take the dependency flag; XAP packages get no signer
                    // check here.
                    return GetAppxApplicationInfo(filePath, isDependency);
                case EnterpriseAppFileType.XapFile:
                    return GetXapApplicationInfo(filePath);
                default:
                    throw new NotSupportedException("File type not supported");
            }
        }

        /// <summary>
        /// Gets the enterprise app file type.
        /// </summary>
        /// <param name="filePath">The file path to be validated.</param>
        /// <returns>Returns the XAP file type for a XAP file, otherwise the appx file type.</returns>
        private static EnterpriseAppFileType GetApplicationFileType(string filePath)
        {
            if (XapEnterpriseApplication.IsFileXapApplication(filePath))
            {
                return EnterpriseAppFileType.XapFile;
            }

            if (AppxEnterpriseApplication.IsFileAppxApplication(filePath))
            {
                return EnterpriseAppFileType.AppxFile;
            }

            throw new NotSupportedException("File Type Not Supported");
        }

        /// <summary>
        /// Gets the app package using the test enterprise package helper.
        /// </summary>
        /// <param name="filePath">path of the app x file</param>
        /// <param name="isDependency">is dependency (or package)</param>
        /// <returns>Returns the app x package.</returns>
        private static EnterpriseApplicationInfo GetAppxApplicationInfo(string filePath, bool isDependency = false)
        {
            // Null means the file is not an APPX package.
            var enterpriseApplication = AppxEnterpriseApplication.CreateFromFile(filePath);

            if (enterpriseApplication == null)
            {
                return null;
            }

            // The stream stays open only inside this block, so ApplicationInfo must be read before
            // the block ends.
            using (var appxPackageStream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                enterpriseApplication.ApplicationStream = appxPackageStream;
                var applicationInfo = enterpriseApplication.ApplicationInfo;
                // Packages with no minimum OS version skip the signer check entirely.
                if (applicationInfo.OsMinVersion != null)
                {
                    // Validate signature
                    var osVersion = new Version(applicationInfo.OsMinVersion);
                    if ((osVersion.Major < UapApplicationOsMinMajorVersion) && (applicationInfo.TargetPlatformType & PlatformTypes.WindowsPhone8x) != 0 && !enterpriseApplication.ValidateApplicationSymantecSigned())
                    {
                        if (isDependency)
                        {
                            // A dependency may pass with a Microsoft signature instead.
                            if (!enterpriseApplication.ValidateApplicationMicrosoftSigned())
                            {
                                throw new NotSupportedException("Invalid application signer.");
                            }
                        }
                        else
                        {
                            throw new NotSupportedException("Invalid application signer.");
                        }
                    }
                }
                return applicationInfo;
            }
        }

        private static EnterpriseApplicationInfo GetXapApplicationInfo(string filePath)
        {
            // Null means the file is not a XAP package.
            var enterpriseApplication = XapEnterpriseApplication.CreateFromFile(filePath);

            if (enterpriseApplication == null)
            {
                return null;
            }

            using (var xapPackageStream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                enterpriseApplication.ApplicationStream = xapPackageStream;
                var xapInfo = enterpriseApplication.ApplicationInfo;
                // This overwrites whatever the manifest parsing set.
                xapInfo.TargetPlatformType = PlatformTypes.WindowsPhone8x; // Only wp8 supports XAP
                // Both names become the product GUID in braces, for example "{2f1c...}". An
                // unparsable ProductID gives the braced empty GUID.
                xapInfo.PackageFullName = xapInfo.PackageFamilyName = string.Format(CultureInfo.InvariantCulture, "{{{0}}}", xapInfo.ProductId);
                xapInfo.PublisherId = null;

                if (string.IsNullOrWhiteSpace(xapInfo.ProcessorArchitecture))
                {
                    // Used when the package has no AppxManifest or its Identity has no
                    // ProcessorArchitecture.
                    xapInfo.ProcessorArchitecture = "arm"; // Default for old XAP
                }

                return xapInfo;
            }
        }

        /// <summary>
        /// Gets the index of the Dependency object in the dependency list (uses file path, minimum version and architecture to determine dependency uniqueness).
        /// Returns -1 if does not exist.
        /// </summary>
        /// <param name="dependencies">A list of dependencies to search through.</param>
        /// <param name="filePath">File path to file that needs to be checked.</param>
        /// <param name="architecture">Architecture to look for.</param>
        /// <returns>Idx (or -1 of it does not exist)</returns>
        /// <exception cref="ArgumentException">No filename present or no dependencies to check.</exception>
        private static int GetDependencyIndex(IEnumerable<EnterpriseAppDependency> dependencies, string filePath, string architecture)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("No filename present");
            }

            // This is evaluated before the null check below, so a null list fails in ToList with
            // ArgumentNullException instead of the ArgumentException.
            var depList = dependencies as IList<EnterpriseAppDependency> ?? dependencies.ToList();

            if (dependencies == null || !depList.Any())
            {
                throw new ArgumentException("No dependencies to check");
            }

            // Opening the file can throw for an unsupported or unsigned package, so validation can
            // fail with an exception as well as with -1.
            var appInfo = GetAppxApplicationInfo(filePath, true);
            foreach (var item in depList)
            {
                // Version parsing throws on malformed MinVersion or package Version strings
                // instead of skipping the entry.
                var minVersion = new Version(item.MinVersion);
                var version = new Version(appInfo.Version);
                // A package matches when its version is at least the minimum, the names are equal
                // ignoring case, and the architecture matches.
                if (version >= minVersion && item.Name.Equals(appInfo.Name, StringComparison.OrdinalIgnoreCase) && appInfo.ProcessorArchitecture.Equals(architecture, StringComparison.OrdinalIgnoreCase))
                {
                    // IndexOf relies on equality, so with equal duplicates it returns the first
                    // equal entry.
                    return depList.IndexOf(item);
                }
            }

            return -1;
        }

        #endregion
    }
}
