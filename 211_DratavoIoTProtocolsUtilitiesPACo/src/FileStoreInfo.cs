/*
 * Holds the download URL for the file store root certificate and reads back from JSON through the
 * parameterless constructor and the property setter.
 */
using Newtonsoft.Json;

namespace Dratavo.IoT.Protocols.Utilities.PACommon
{
    public class FileStoreInfo
    {
        [JsonConstructor]
        public FileStoreInfo()
        {
        }

        public FileStoreInfo(string fileStoreRootCertificateDownloadUrl)
        {
            FileStoreRootCertificateDownloadUrl = fileStoreRootCertificateDownloadUrl;
        }

        public string FileStoreRootCertificateDownloadUrl { get; set; }
    }
}
