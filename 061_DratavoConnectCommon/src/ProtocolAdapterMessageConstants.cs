/*
 * Holds the shared string identifiers for protocol-adapter messaging: message ids, action ids,
 * JSON segment and token names, settings keys, action input names and fixed error texts. Because
 * they are const, they can be used in switch labels and attribute arguments. The only behaviour is
 * a case-insensitive lookup. It tells callers whether an action or message id belongs to the small
 * set whose contents are logged as PreventLogTokenString.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.Common
{
    public static class ProtocolAdapterMessageConstants
    {
        /// <summary>
        /// These are plain constants. Only the not-logged set below compares case-insensitively, so
        /// everywhere else casing depends on how each caller compares.
        /// </summary>
        public const string SuccessMessageId = "Success";
        /// <summary>Logged in place of a message whose action asks not to be logged.</summary>
        public const string PreventLogTokenString = "<not logged>";
        public const string ErrorMessageId = "Error";
        /// <summary>
        /// This is one of the entries in the not-logged set, so
        /// ShouldPreventLoggingForActionOrMessage returns true for it.
        /// </summary>
        public const string ApiRegisteredMessageId = "ApiRegistered";
        public const string PACustomAlertMessageId = "PACustomAlert";
        public const string HealthCheckStateMessageId = "HealthState";
        public const string NewDevicesMessageId = "NewDevices";
        public const string DiscoverDevicesMessageId = "DiscoverDevices";
        public const string DisconnectedMessageId = "Disconnected";
        /// <summary>
        /// This has the same string as RegisterSettingsKey, so this response id also falls into the
        /// not-logged set, although only RegisterSettingsKey is listed there.
        /// </summary>
        public const string RegisterApiSettingsResponseMessageId = "RegisterAPISettings";
        public const string ChangeClusterSettingsMessageId = "ChangeClusterSettings";
        public const string ChangeAssignedDevicesMessageId = "ChangeAssignedDevices";
        public const string ManagementMessageRollbackMessageId = "ManagementMessageRollback";
        /// <summary>
        /// This is listed in the not-logged set, but Unregister below is not. The set needs
        /// whole-string equality, not a prefix or substring match.
        /// </summary>
        public const string ActionIdRegister = "Register";
        public const string ActionIdUnregister = "Unregister";
        public const string ActionIdSearchNewDevices = "SearchNewDevices";
        public const string ActionIdBulkImportDevices = "BulkImportDevices";
        public const string ActionIdCheckDevicesConnectivity = "CheckDevicesConnectivity";

        /// <summary>
        /// ActionIdInitializeProtocol and InitializeProtocolMessageIdNoVersion hold the same
        /// string. InitializeProtocolMessageId differs from it only by the trailing 4, so telling
        /// the two message ids apart needs a full-string comparison; a prefix test on
        /// InitializeProtocol matches both.
        /// </summary>
        public const string ActionIdInitializeProtocol = "InitializeProtocol";
        public const string InitializeProtocolMessageIdNoVersion = "InitializeProtocol";
        public const string InitializeProtocolMessageId = "InitializeProtocol4";

        public const string InitializeProtocolMessageContentsJsonSegmentId = "InitializeProtocolMessageContentsJson";
        public const string InitActionsForClusterValidationJsonToken = "InitActions";
        public const string RegisterSettingsKey = "RegisterAPISettings";
        public const string ClusterSettingsKey = "ClusterSettings";
        public const string UpdateFileStoreInfoActionId = "UpdateFileStoreInfo";
        public const string UpdateFileStoreRootCertificateForProtocolInstanceMessageId = "UpdateFileStoreRootCertificateForProtocolInstance";
        public const string UpdateConnectRootCertificateForProtocolInstanceMessageId = "UpdateConnectRootCertificateForProtocolInstance";
        public const string UpdatePAFromPortableInstallerMessageId = "UpdatePAFromPortableInstaller";
        public const string UpdateWebhookReceiverSettingsMessageId = "UpdateWebhookReceiverSettings";

        public const string FileStoreInfoMessageId = "FileStoreInfo";

        public const string TenantIdKey = "TenantId";
        public const string SessionIdKey = "SessionId";

        public const string AssignedDevicesJsonSegmentId = "AssignedDevicesJson";

        public const string ManagementMessageRollbackJsonSegmentId = "ManagementMessageRollbackJson";

        public const string SyncManagementServersListMessageId = "SyncManagementServersList";
        public const string ManagementServersListSegmentId = "ManagementServersList";

        public const string ManagementServerBossSegmentId = "ManagementServerBoss";

        public const string RootCertificateFileSegmentId = "RootCertificateFile";

        public const string PACustomAlertInfoCodeTokenId = "InfoCode";
        public const string PACustomAlertErrorCodeTokenId = "ErrorCode";

        public const string RemoteControlRequestMessageId = "RemoteControlRequest";
        public const string RemoteControlResponseMessageId = "RemoteControlResponse";

        public const string JsonArrayPrefix = "ARRAY:";
        public const string JsonObjectPrefix = "OBJECT:";
        public const string Obscure = "????";
        public const string APIServerErrorId = "APIServerError";
        public const string Unauthorized = "Unauthorized";

        public const string GetHealthStateMessageId = "GetHealthState";
        public const string DeployCertMessageId = "DeployCertificate";
        public const string ActivateCertMessageId = "ActivateCertificate";
        public const string CancelActivateCertMessageId = "CancelCertificateActivation";
        /// <summary>
        /// RegisterAPI is a separate value from Register and RegisterAPISettings and is not in the
        /// not-logged set, so ShouldPreventLoggingForActionOrMessage returns false for it.
        /// </summary>
        public const string RegisterApiMessageId = "RegisterAPI";
        public const string UnregisterApiMessageId = "UnregisterAPI";

        public const string ResourceJsonToken = "Resource";
        public const string ApiIdJsonToken = "ApiId";
        public const string SettingsJsonToken = "Settings";
        public const string OnlineProtocolInstanceIdList = "OnlineProtocolInstanceIdList";
        public const string OfflineProtocolInstanceIdList = "OfflineProtocolInstanceIdList";
        public const string BulkImportDevicesTotalCount = "BulkImportDevicesTotalCount";
        public const string BulkImportDevicesFailureCount = "BulkImportDevicesFailureCount";
        public const string BulkImportInputFileToken = "InputFile";

        public const string ConnectionStatusEventId = "ConnectionStatusEvent";

        public const string SyncPrintServersListMessageId = "SyncPrintServersList";
        public const string PrintServersListSegmentId = "PrintServersList";

        public const string RemoteUpdateInProgressErrorMessage = "An action to run a portable installer is already in progress";
        public const string RemoteUpdateUnsupportedPlatformErrorMessagePrefix = "Remote updating is not supported for PA on platform";
        public const string ActionInputInstallerPackage = "InstallerPackage";
        public const string ActionInputEncryptionKey = "EncryptionKey";

        public const string ActionInputConnectRootCertificate = "ConnectRootCertificate";

        public const string ActionInputConnectRootCertificatePassword = "ConnectRootCertificatePassword";

        public const string ActionInputFileStoreRootCertificate = "FileStoreRootCertificate";
        /// <summary>
        /// The set uses StringComparer.OrdinalIgnoreCase, so REGISTER or apiregistered also match.
        /// Its three entries cover four constants, because RegisterSettingsKey and
        /// RegisterApiSettingsResponseMessageId share one value. The static initializer builds it
        /// once; after that it is only read.
        /// </summary>
        private static readonly HashSet<string> ActionsAndMessagesThatShouldNotBeLogged = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
        {
           ActionIdRegister,
           RegisterSettingsKey,
           ApiRegisteredMessageId
        };

        /// <summary>
        /// Null, empty or whitespace-only input returns false before the set is consulted; anything
        /// else is a whole-string, case-insensitive membership test. For example, "register" gives
        /// true, "Register " with a trailing space gives false, and "RegisterAPI" gives false.
        /// </summary>
        public static bool ShouldPreventLoggingForActionOrMessage(string actionOrMessageId)
        {
            return !string.IsNullOrWhiteSpace(actionOrMessageId) &&  ActionsAndMessagesThatShouldNotBeLogged.Contains(actionOrMessageId);
        }

        public const string PrintRequestMessageId = "PrintRequestMessage";
        public const string PrintResponseMessageId = "PrintResponseMessage";
        public const string PrintAlertMessageId = "PrintAlertMessage";

        public const string PdfPrinterId = "PDF";
    }

}
