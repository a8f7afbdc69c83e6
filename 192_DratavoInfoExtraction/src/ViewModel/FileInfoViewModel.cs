using System.ComponentModel;

namespace Dratavo.InfoExtraction.ViewModel
{
    /// <summary>
    /// The DisplayName values here are the labels MainViewModel uses for display and clipboard
    /// rows. The property order sets the row order.
    /// </summary>
    public class FileInfoViewModel
    {
        [DisplayName("Application Name")]
        public string ApplicationName { get; set; }

        [DisplayName("Application Type")]
        public string ApplicationType { get; set; }

        [DisplayName("Version")]
        public string Version { get; set; }

        [DisplayName("Package Family Name")]
        public string PackageFamilyName { get; set; }

        [DisplayName("Package Full Name")]
        public string PackageFullName { get; set; }

        [DisplayName("Application ID")]
        public string ApplicationId { get; set; }

        [DisplayName("App ID")]
        public string AppId { get; set; }
    }
}
