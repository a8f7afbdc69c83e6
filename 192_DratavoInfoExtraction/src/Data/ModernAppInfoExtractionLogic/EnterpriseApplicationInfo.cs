namespace Dratavo.InfoExtraction.Data.ModernAppInfoExtractionLogic
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;

    /// <summary>
    /// This class provides APIs to extract Enterprise Application information.
    /// </summary>
    public class EnterpriseApplicationInfo
    {
        /// <summary>
        /// Gets or sets the type of the file.
        /// </summary>
        /// <value>The type of the file.</value>
        public EnterpriseAppFileType FileType { get; set; }

        /// <summary>
        /// Gets or sets the name of the application.
        /// </summary>
        /// <value>The name of the application.</value>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the author of the application.
        /// </summary>
        /// <value>The author of the application.</value>
        public string Author { get; set; }

        /// <summary>
        /// Gets or sets the name of the application.
        /// </summary>
        /// <value>The name of the application.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the processor architecture.
        /// </summary>
        /// <value>The processo architecture.</value>
        public string ProcessorArchitecture { get; set; }

        /// <summary>
        /// Gets or sets the application publilsher.
        /// </summary>
        /// <value>The publilsher of the application.</value>
        public string Publisher { get; set; }

        /// <summary>
        /// Gets or sets the productId.
        /// </summary>
        /// <value>The productId of the application.</value>
        public Guid ProductId { get; set; }

        /// <summary>
        /// Gets or sets the application publilsher.
        /// </summary>
        /// <value>The publilsher of the application.</value>
        public string PublisherId { get; set; }

        /// <summary>
        /// Gets or sets the application resource id.
        /// </summary>
        /// <value>The resource id of the application.</value>
        public string ResourceId { get; set; }

        /// <summary>
        /// Gets or sets the application description.
        /// </summary>
        /// <value>The description of the application.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the application genre.
        /// </summary>
        /// <value>The genre of the application.</value>
        public string Genre { get; set; }

        /// <summary>
        /// Gets or sets the application version.
        /// </summary>
        /// <value>The version of the application.</value>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the .Net type for an application
        /// </summary>
        /// <value>
        /// The Type of the Runtime.
        /// </value>
        public string RuntimeType { get; set; }

        /// <summary>
        /// Gets or sets the application size.
        /// </summary>
        /// <value>The size of the application.</value>
        public long Size { get; set; }

        /// <summary>
        /// Gets or sets the minimum OS version to install the application.
        /// </summary>
        /// <value>
        /// The minimum OS version.
        /// </value>
        public string OsMinVersion { get; set; }

        /// <summary>
        /// Gets the application information stream.
        /// </summary>
        /// <value>The application information stream.</value>
        public Stream ApplicationIcon { get; set; }

        /// <summary>
        /// Gets or sets the package family name of the application.
        /// </summary>
        /// <value>The package full name.</value>
        public string PackageFamilyName { get; set; }

        /// <summary>
        /// Gets or sets the package full name of the application.
        /// </summary>
        /// <value>The package full name.</value>
        public string PackageFullName { get; set; }

        /// <summary>
        /// Gets or sets the name of the application file.
        /// This property is used to set the name of the downloaded file in SID.
        /// </summary>
        /// <value>The name of the application file.</value>
        public string ApplicationFileName { get; set; }

        /// <summary>
        /// Gets or sets the type of the target platform.
        /// </summary>
        /// <value>
        /// The type of the target platform.
        /// </value>
        public PlatformTypes TargetPlatformType { get; set; }

        /// <summary>
        /// Gets or sets whether the app is an enlightened LoB app.
        /// </summary>
        /// <value>
        /// Whether the app is an enlightened LoB app.
        /// </value>
        public bool IsEnlightened { get; set; }

        /// <summary>
        /// Gets or sets the ApplicationId of the application.
        /// </summary>
        /// <value>The application Id</value>
        public string ApplicationId { get; set; }

        /// <summary>
        /// Gets or sets the dependencies for UWP apss.
        /// </summary>
        /// <value>The application Id</value>
        public IEnumerable<EnterpriseAppDependency> Dependencies { get; set; }
    }
}
