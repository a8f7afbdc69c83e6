using System.Collections.Generic;

namespace Dratavo.InfoExtraction.Data.ModernAppInfoExtractionLogic
{
    /// <summary>
    /// Platform types.
    /// </summary>
    [System.FlagsAttribute]
    public enum PlatformTypes
    {
        /// <summary>
        /// Not defined.
        /// </summary>
        None = 0,

        /// <summary>
        /// Windows 8.x platform.
        /// </summary>
        Windows8x = 1,

        /// <summary>
        /// Windows Phone 8.x platform.
        /// </summary>
        WindowsPhone8x = 2,

        /// <summary>
        /// Windows Mobile platform.
        /// </summary>
        WindowsMobile = 4,

        /// <summary>
        /// Windows Desktop platform.
        /// </summary>
        WindowsDesktop = 8,

        /// <summary>
        /// Windows Universal platform.
        /// </summary>
        WindowsUniversal = 12,

        /// <summary>
        /// Windows Team platform.
        /// </summary>
        WindowsTeam = 16,
    }

    /// <summary>
    /// Provides information about modern application(Windows Runtime).
    /// </summary>
    public interface IWindowsModernApplicationService
    {
        #region XAP

        /// <summary>
        /// Gets application information from the windows runtime xap package.
        /// </summary> 
        /// <param name="filePath">Path to *.xap.</param>
        /// <returns>Application information.<see cref="EnterpriseApplicationInfo"/></returns>
        EnterpriseApplicationInfo GetApplicationDescriptor(string filePath);

        /// <summary>
        /// Gets main dependencies application can reference.
        /// </summary>
        /// <param name="filePath">Path to *.xap package.</param>
        EnterpriseApplicationInfo GetApplicationDependencyDescriptor(string filePath);

        /// <summary>
        /// Checks that pointed XAP is suitable to add to dependencies list.
        /// </summary>
        /// <param name="dependencies">Dependencies list.</param>
        /// <param name="filePath">Path to the dependency XAP.</param>
        /// <param name="architecture">Required dependency architecture.</param>
        bool IsDependencyValid(IEnumerable<EnterpriseAppDependency> dependencies, string filePath, string architecture);

        /// <summary>
        /// Updates or adds the dependencies list with the new dependency which is defined by the path to the XAP package.
        /// </summary>
        /// <param name="dependencies">Already defined dependencies lists.</param>
        /// <param name="filePath">Path to the dependency XAP package.</param>
        /// <param name="architecture">Required dependency architecture.</param>
        IEnumerable<EnterpriseAppDependency> UpdateDependenciesList(IEnumerable<EnterpriseAppDependency> dependencies, string filePath, string architecture);

        #endregion XAP
    }

}
