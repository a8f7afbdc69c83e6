using System;
using System.IO;
using System.Reflection;
using System.Web.Hosting;
using Dratavo.HelpDesk.Service.Contracts.Attachment;

namespace Dratavo.HelpDesk.Service.Attachment.RestApi.Providers
{
    /// <summary>
    /// Resolves the configured upload and download folders to absolute paths and makes sure they
    /// exist.
    /// </summary>
    public class FolderProvider : IFolderProvider
    {
        public FolderProvider(AttachmentServiceConfig configSettings)
        {
            ConfigSettings = configSettings;
        }

        public AttachmentServiceConfig ConfigSettings { get; set; }

        #region IFolderProvider members

        public string GetDownloadPath()
        {
            return GetMappedPath(ConfigSettings.DownloadStorageDirectory);
        }

        public string GetUploadPath()
        {
            return GetMappedPath(ConfigSettings.UploadStorageDirectory);
        }

        /// <summary>
        /// Variables are expanded first, so a value such as "%TEMP%\files" becomes rooted and skips
        /// mapping. A relative path is resolved against the site root under IIS, otherwise against
        /// the executing assembly's folder.
        /// </summary>
        private static string GetMappedPath(string path)
        {
            // Make sure we handle env vars in a custom configured path.
            path = Environment.ExpandEnvironmentVariables(path);
            // Is the path relative?
            if (!Path.IsPathRooted(path))
            {
                // If hosted under IIS, HostingEnvironment.MapPath() will return a non-null
                // value. However, if not hosted under IIS, it will be null. That seems to
                // be the hard way to determine whether we're running under a NT Process or
                // IIS. If unable to map the path, we will fall back on the location of
                // the currently executing code.
                string mappedPath = null;
                if (HostingEnvironment.IsHosted)
                {
                    mappedPath = HostingEnvironment.MapPath("~");
                }
                // Attempt to discover an alternative mapped path that is hosting-friendly.
                if (String.IsNullOrWhiteSpace(mappedPath))
                {
                    mappedPath = new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).LocalPath;
                }

                path = Path.Combine(mappedPath, path);
            }

            // Create the folder if it doesn't exist.
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return path;
        }

        #endregion
    }
}
