namespace Dratavo.InfoExtraction.Models
{
    /// <summary>
    /// What identifies an application file: its name, type and version, and for packaged apps the
    /// package names and ids.
    /// </summary>
    public class FileInfo
    {
        public string ApplicationName { get; set; }

        public string ApplicationType { get; set; }

        public string Version { get; set; }

        public string PackageFamilyName { get; set; }

        public string PackageFullName { get; set; }

        public string ApplicationId { get; set; }

        public string AppId { get; set; }
    }
}
