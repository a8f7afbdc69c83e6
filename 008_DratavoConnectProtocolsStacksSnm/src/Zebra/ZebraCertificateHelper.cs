using Dratavo.Connect.Protocols.Stacks.Base.Storage;

namespace Dratavo.Connect.Protocols.Stacks.Snmp.Zebra
{
    /// <summary>
    /// Fetches certificate files from the file store under the names the printer's network settings read them by.
    /// </summary>
    public static class ZebraCertificateHelper
    {
        public enum CertType
        {
            Ca,
            Client,
            Key
        }

        /// <summary>
        /// The wireless (WiFi) files are CACERT.NRD, CLIENT.NRD and CLIENTKY.NRD; the wired (LAN) ones carry a
        /// WIRED prefix. Throws when the file store does not return the file.
        /// </summary>
        public static async Task<(string Name, Stream Data)> GetCertFromFileStoreAsync(FileStoreModule fileStore, string url, string sha256Hash, string certificateCategory, CertType certType)
        {
            var data = await fileStore.GetFileAsync(url, sha256Hash).ConfigureAwait(false)
                ?? throw new InvalidOperationException($"Cannot retrieve the {certType} certificate file from the File Store Service");

            var prefix = certificateCategory == "LAN" ? "WIRED" : string.Empty;
            var name = certType switch
            {
                CertType.Ca => "CACERT.NRD",
                CertType.Client => "CLIENT.NRD",
                _ => "CLIENTKY.NRD"
            };

            return (prefix + name, data);
        }
    }
}
