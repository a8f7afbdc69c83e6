/*
 * Names the message ids, action ids, JSON tokens, segment ids and keys that protocol adapter
 * messages use, and tells whether an id belongs to the set kept out of logs. These are C#
 * constants, so their values are compiled into every assembly that uses them; changing one means
 * rebuilding those callers too.
 */
namespace Dratavo.IoT.Common
{
    public static class ProtocolAdapterMessageConstants
    {
        /// <summary>
        /// Ids of messages sent as replies, alerts, health states and device events.
        /// </summary>
        public const string SuccessMessageId = "Success";
        public const string ErrorMessageId = "Error";
        public const string ApiRegisteredMessageId = "ApiRegistered";
        public const string PACustomAlertMessageId = "PACustomAlert";
        public const string HealthCheckStateMessageId = "HealthState";
        public const string NewDevicesMessageId = "NewDevices";
        public const string DiscoverDevicesMessageId = "DiscoverDevices";
        public const string DisconnectedMessageId = "Disconnected";
        /// <summary>
        /// Its value is the same string as RegisterSettingsKey, so
        /// ShouldPreventLoggingForActionOrMessage also blocks logging for this id.
        /// </summary>
        public const string RegisterApiSettingsResponseMessageId = "RegisterAPISettings";

        /// <summary>
        /// Ids of management messages that change cluster settings, change the assigned devices or
        /// roll back a management message.
        /// </summary>
        public const string ChangeClusterSettingsMessageId = "ChangeClusterSettings";
        public const string ChangeAssignedDevicesMessageId = "ChangeAssignedDevices";
        public const string ManagementMessageRollbackMessageId = "ManagementMessageRollback";

        /// <summary>
        /// Action ids, as distinct from message ids.
        /// </summary>
        public const string ActionIdRegister = "Register";
        public const string ActionIdUnregister = "Unregister";
        public const string ActionIdSearchNewDevices = "SearchNewDevices";
        public const string ActionIdBulkImportDevices = "BulkImportDevices";
        public const string ActionIdCheckDevicesConnectivity = "CheckDevicesConnectivity";
        public const string ActionIdInitializeProtocol = "InitializeProtocol";

        /// <summary>
        /// ActionIdInitializeProtocol has the same value. The versioned message id below adds "4",
        /// giving "InitializeProtocol4", so the two forms don't compare equal.
        /// </summary>
        public const string InitializeProtocolMessageIdNoVersion = "InitializeProtocol";
        public const string InitializeProtocolMessageId = InitializeProtocolMessageIdNoVersion + "4";
        
        /// <summary>
        /// Names of the JSON segment and tokens that carry the initialize-protocol contents, init
        /// actions, register settings and cluster settings.
        /// </summary>
        public const string InitializeProtocolMessageContentsJsonSegmentId = "InitializeProtocolMessageContentsJson";
        public const string InitActionsForClusterValidationJsonToken = "InitActions";
        public const string RegisterSettingsKey = "RegisterAPISettings";
        public const string ClusterSettingsKey = "ClusterSettings";

        public const string UpdateFileStoreInfoActionId = "UpdateFileStoreInfo";

        /// <summary>
        /// Ids of messages that push a new root certificate, installer or webhook setting to a
        /// protocol instance.
        /// </summary>
        public const string UpdateFileStoreRootCertificateForProtocolInstanceMessageId = "UpdateFileStoreRootCertificateForProtocolInstance";
        
        public const string UpdateConnectRootCertificateForProtocolInstanceMessageId = "UpdateConnectRootCertificateForProtocolInstance";
        public const string UpdatePAFromPortableInstallerMessageId = "UpdatePAFromPortableInstaller";
        public const string UpdateWebhookReceiverSettingsMessageId = "UpdateWebhookReceiverSettings";

        public const string FileStoreInfoMessageId = "FileStoreInfo";

        /// <summary>
        /// Keys and segment ids for tenant, session, assigned devices, rollback data, the
        /// management server list and root certificate files.
        /// </summary>
        public const string TenantIdKey = "TenantId";
        public const string SessionIdKey = "SessionId";
        public const string AssignedDevicesJsonSegmentId = "AssignedDevicesJson";
        public const string ManagementMessageRollbackJsonSegmentId = "ManagementMessageRollbackJson";
		public const string SyncManagementServersListMessageId = "SyncManagementServersList";
        public const string ManagementServersListSegmentId = "ManagementServersList";
		public const string ManagementServerBossSegmentId = "ManagementServerBoss";
        public const string RootCertificateFileSegmentId = "RootCertificateFile";

        /// <summary>
        /// Token names for the info and error codes carried in a custom alert.
        /// </summary>
        public const string PACustomAlertInfoCodeTokenId = "InfoCode";
        public const string PACustomAlertErrorCodeTokenId = "ErrorCode";

        public const string RemoteControlRequestMessageId = "RemoteControlRequest";
        public const string RemoteControlResponseMessageId = "RemoteControlResponse";

        /// <summary>
        /// Both prefixes end with a colon, which is part of the constant value.
        /// </summary>
        public const string JsonArrayPrefix = "ARRAY:";
        public const string JsonObjectPrefix = "OBJECT:";

        public const string Obscure = "????";

        /// <summary>
        /// Ids of API server errors and of unauthorized responses.
        /// </summary>
        public const string APIServerErrorId = "APIServerError";
        public const string Unauthorized = "Unauthorized";

        /// <summary>
        /// Message ids for health checks, certificate deploy and activation, API registration, and
        /// the JSON tokens those messages use.
        /// </summary>
        public const string GetHealthStateMessageId = "GetHealthState";
        public const string DeployCertMessageId = "DeployCertificate";
        public const string ActivateCertMessageId = "ActivateCertificate";
        public const string CancelActivateCertMessageId = "CancelCertificateActivation";
        public const string RegisterApiMessageId = "RegisterAPI";
        public const string UnregisterApiMessageId = "UnregisterAPI";
        public const string ResourceJsonToken = "Resource";
        public const string ApiIdJsonToken = "ApiId";
        public const string SettingsJsonToken = "Settings";

        /// <summary>
        /// Keys for the lists of online and offline protocol instance ids.
        /// </summary>
        public const string OnlineProtocolInstanceIdList = "OnlineProtocolInstanceIdList";
        public const string OfflineProtocolInstanceIdList = "OfflineProtocolInstanceIdList";

        /// <summary>
        /// Keys for the total and failed counts of a bulk device import.
        /// </summary>
        public const string BulkImportDevicesTotalCount = "BulkImportDevicesTotalCount";
        public const string BulkImportDevicesFailureCount = "BulkImportDevicesFailureCount";
        
        public const string BulkImportInputFileToken = "InputFile";
        
        public const string ConnectionStatusEventId = "ConnectionStatusEvent";

        /// <summary>
        /// Fixed error text for the case where a portable installer run is already in progress.
        /// </summary>
        public const string RemoteUpdateInProgressErrorMessage = "An action to run a portable installer is already in progress";

        /// <summary>
        /// Names of action inputs; these are the names of the inputs, not their values.
        /// </summary>
        public const string ActionInputInstallerPackage = "InstallerPackage";
        public const string ActionInputEncryptionKey = "EncryptionKey";
        public const string ActionInputConnectRootCertificate = "ConnectRootCertificate";
        
        public const string ActionInputConnectRootCertificatePassword = "ConnectRootCertificatePassword";
        public const string ActionInputFileStoreRootCertificate = "FileStoreRootCertificate";

        /// <summary>
        /// The set ignores case, so "register" and "REGISTER" both match ActionIdRegister. It holds
        /// three values: "Register", "RegisterAPISettings" and "ApiRegistered".
        /// </summary>
        private static readonly HashSet<string> ActionsAndMessagesThatShouldNotBeLogged =
            new(StringComparer.OrdinalIgnoreCase)
            {
                ActionIdRegister,
                RegisterSettingsKey,
                ApiRegisteredMessageId
            };

        public static bool ShouldPreventLoggingForActionOrMessage(string actionOrMessageId)
        {
            // Null, empty or whitespace ids return false before the set is checked. The whole id
            // must match, so "RegisterAPI" returns false while "registerapisettings" returns true.
            return !string.IsNullOrWhiteSpace(actionOrMessageId) && ActionsAndMessagesThatShouldNotBeLogged.Contains(actionOrMessageId);
        }
    }
}
