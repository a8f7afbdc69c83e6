/*
 * Declares fourteen request-processing flags with Regular as default 0; inserting a member
 * renumbers all later ones.
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities;

public enum RequestProcessingFlag
{
    Regular,
    DiscoverDevices,
    Register,
    AuthorizationCode,
    Token,
    TokenRefresh,
    SearchNewDevices,
    InitializePA,
    NotSupported,
    DownloadFileFromServer,
    UpdateConnectRootCertificate,
    UpdateFileStoreRootCertificate,
    PushFirmwareFile,
    Reboot
}
