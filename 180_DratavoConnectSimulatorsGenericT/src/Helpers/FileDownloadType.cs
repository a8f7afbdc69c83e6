/*
 * Kinds of downloaded file with fixed numbers; Invalid is 0, so an unset value reads as Invalid.
 */
namespace Dratavo.Connect.Simulators.GenericThermal.Helpers
{
    public enum FileDownloadType
    {
        Invalid = 0,
        RootCertificate = 1,
        ClientCertificate = 2,
        FirmwareDownload = 3,
        ClientKey = 4,
        ACMEClientCertificate = 5,
        Default = 6
    }
}
