using Dratavo.Connect.Common.Definitions;
using Dratavo.PrintServer.Common.Definitions;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Utilities;

#region Constants

/// <summary>
/// Request Processing Types
/// </summary>
public enum RequestProcessingFlag
{
    /// <summary>
    /// Members take implicit values from their position, with Regular as 0 and the default for an
    /// unset field. Inserting or reordering members shifts every later value, so append new flags
    /// at the end.
    /// </summary>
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
    DownloadFirmwareFileFromFilestoreAndPushToDevice,
    Reboot,
    DownloadTextResponse,
    DownloadBinaryResponse,
    DownloadFileFromFilestoreAndPushToDevice,
    CustomCertificateDeploy,
    DeleteCertificate,
    GetCertificates,
    ApplyCertificateSettings8021X,
    ApplyCertificateSettingsWLAN,
    ApplyCertificateSettingsSSLTLS,
    Unsubscribe,
    PushFileDirectConnection,
    PushCommandDirectConnection,
    GetValueDirectConnection,
    UserManagement,
    DiscoverAll,
    ResetDevice,
    DownloadFileFromDevice,
    SubscribeForDeviceEvents,
    DeviceAction,
    DeviceDataTunnel,
    DeviceActionCustomPolicyCertificateDeploy,
    AndroidPolicyDeployment,
    DeployAppAndRouteApps,
    CreateDeployGroupAndDeployAppViaApkUrl,
    DeployAppAndCreatePrestageGroup,
    DeployAppAndCreateConnectorConfiguration
}

/// <summary>
/// HTTP Client type used for incoming requests
/// </summary>
public enum RequestType
{
    HttpClient,
    WebRequest
}

/// <summary>
/// Response Status Types
/// </summary>
public enum ResponseStatusType
{
    /// <summary>
    /// HTTPCode is 0, so an unset status type reads the HTTP status rather than an application
    /// code.
    /// </summary>
    HTTPCode,
    ApplicationCode,
    // The status is read from a description in the body; only the response data counts, with no status.
    Description,
    OnlyResponseData
}
#endregion
