using System.Collections.Generic;
using System.Linq;

namespace Dratavo.IoT.NetStandardCommon
{
    /// <summary>
    /// These strings are exchanged between processes, so both sides must agree on each exact value.
    /// </summary>
    public static class ProtocolAdapterMessageConstants
    {
        // Message ID
        // Implicit options: NEEDSRESPONSE;NOBUFFER;
        public const string SuccessMessageId = "Success";

        // Message ID
        // Implicit options: NEEDSRESPONSE;NOBUFFER;
        public const string ErrorMessageId = "Error";

        /// <summary>
        /// Indicates an API endpoint has (re)starte.
        /// 
        /// Response could be:
        /// - RegisterAPISettings.
        /// </summary>
        public const string ApiRegisteredMessageId = "ApiRegistered";

        /// <summary>
        /// Used to indicate that the PA wants to raise an alert on DRATAVO Connect.
        /// </summary>
        public const string PACustomAlertMessageId = "PACustomAlert";

        /// <summary>
        /// Used by the PA to report its health state. The response will be
        /// the connect server's response.
        /// </summary>
        public const string HealthCheckStateMessageId = "HealthState";

        /// <summary>
        /// Message for PA services to push new devices to Mobi Server.
        /// 
        /// Parameters:
        /// DeviceId_Name={uniqueName};DeviceId_Type={uniqueType};Value={revisionText}
        /// 
        /// Response:
        ///   Success
        ///   Error
        /// </summary>
        public const string NewDevicesMessageId = "NewDevices";

        /// <summary>
        /// Message for PA to discover devices.  This communication is in a response-request
        /// relationship.
        /// 
        /// Response:
        /// Success
        /// Error
        /// </summary>
        public const string DiscoverDevicesMessageId = "DiscoverDevices";

        /// <summary>
        /// Used by the PA to indicate it has unexpectedly disconnected.
        /// There is a separate message that's used when it has been
        /// shut down cleanly (see ShutDownMessageId).
        /// 
        /// Response:
        /// The Mobi Server should not reply to this message.
        /// </summary>
        public const string DisconnectedMessageId = "Disconnected";

        /// <summary>
        /// Response to ApiRegistered.  However, it goes beyond that;
        /// it also passes the settings.
        /// </summary>
        public const string RegisterApiSettingsResponseMessageId = "RegisterAPISettings";

        /// <summary>
        /// Response to connecting to the server.
        /// </summary>
        public const string ChangeClusterSettingsMessageId = "ChangeClusterSettings";

        /// <summary>
        /// Deprecated.
        /// </summary>
        public const string ChangeAssignedDevicesMessageId = "ChangeAssignedDevices";

        /// <summary>
        /// The JSON body goes in ManagementMessageRollbackJsonSegmentId.
        /// </summary>
        public const string ManagementMessageRollbackMessageId = "ManagementMessageRollback";

        ///<summary>
        /// Actions & Responses associated with management requests.
        ///</summary>
        public const string ActionIdRegister = "Register";

        public const string ActionIdUnregister = "Unregister";
        public const string ActionIdSearchNewDevices = "SearchNewDevices";
        public const string ActionIdBulkImportDevices = "BulkImportDevices";
        public const string ActionIdCheckDevicesConnectivity = "CheckDevicesConnectivity";

        /// <summary>
        /// This is the value of the TopicName element in protocol_api.xml.
        /// </summary>
        public const string ActionIdInitializeProtocol = "InitializeProtocol";

        /// <summary>
        /// Differs from ActionIdInitializeProtocol only by the trailing "2"; the two values are not
        /// interchangeable.
        /// </summary>
        public const string InitializeProtocolMessageId = "InitializeProtocol2";

        /// <summary>
        /// This is the ID of the json segment of the InitializeProtocol2 message, which
        /// contains a serialized copy of Dratavo.IoT.MobiControl.Api.Contracts.ProtocolToMgmtMessage.
        /// </summary>
        public const string InitializeProtocolMessageContentsJsonSegmentId = "InitializeProtocolMessageContentsJson";

        // Settings.
        public const string RegisterSettingsKey = "RegisterAPISettings";

        public const string ClusterSettingsKey = "ClusterSettings";
        public const string FileStoreInfoKey = "FileStoreInfo";
        public const string TenantIdKey = "TenantId";

        // To store a list of devices, along with the PA that's supposed to manage them.
        public const string AssignedDevicesJsonSegmentId = "AssignedDevicesJson";

        /// <summary>
        /// Used in the rare case that a response isn't sent back from the MC server.
        /// </summary>
        public const string ManagementMessageRollbackJsonSegmentId = "ManagementMessageRollbackJson";

        public const string SyncManagementServersListMessageId = "SyncManagementServersList";

        public const string ManagementServersListSegmentId = "ManagementServersList";

        /// <summary>
        /// Contains hostname of the management server instance containing the boss role of the rule management
        /// </summary>
        public const string ManagementServerBossSegmentId = "ManagementServerBoss";

        public const string PACustomAlertInfoCodeTokenId = "InfoCode";
        public const string PACustomAlertErrorCodeTokenId = "ErrorCode";

        public const string RemoteControlRequestMessageId = "RemoteControlRequest";
        public const string RemoteControlResponseMessageId = "RemoteControlResponse";

        /// <summary>
        /// Used in access token value to prefix the access token is an array element
        /// </summary>
        public const string JsonArrayPrefix = "ARRAY:";

        /// <summary>
        /// Used in access token value to prefix the access token is an object
        /// </summary>
        public const string JsonObjectPrefix = "OBJECT:";


        public const string Obscure = "????";
        
        /// <summary>
        /// Case-insensitive. RegisterApiSettingsResponseMessageId has the same text as
        /// RegisterSettingsKey, so that message is covered too.
        /// </summary>
        private static readonly HashSet<string> ActionsAndMessagesThatShouldNotBeLogged = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
        {
            ActionIdRegister,
            RegisterSettingsKey,
        };

        /// <summary>
        /// Null or blank ids never match. Only exact ids are suppressed, so "RegisterAPI" and
        /// "Unregister" are still logged.
        /// </summary>
        public static bool ShouldPreventLoggingForActionOrMessage(string actionOrMessageId)
        {
            return !string.IsNullOrWhiteSpace(actionOrMessageId)
                && ActionsAndMessagesThatShouldNotBeLogged.Contains(actionOrMessageId);
        }

        public const string APIServerErrorId = "APIServerError";

        public const string Unauthorized = "Unauthorized";


        public const string GetHealthStateMessageId = "GetHealthState";

        public const string DeployCertMessageId = "DeployCertificate";
        public const string ActivateCertMessageId = "ActivateCertificate";

        public const string CancelActivateCertMessageId = "CancelCertificateActivation";
        /// <summary>
        /// Distinct from ActionIdRegister ("Register"); only the latter is in the no-logging set.
        /// </summary>
        public const string RegisterApiMessageId = "RegisterAPI";
        public const string UnregisterApiMessageId = "UnregisterAPI";

        /// <summary>
        /// Used to identify a Resource in a JSON request or response message
        /// </summary>
        public const string ResourceJsonToken = "Resource";

        /// <summary>
        /// Used to identify a Api in a JSON request or response message
        /// </summary>
        public const string ApiIdJsonToken = "ApiId";

        /// <summary>
        /// Used to identify a Settings in a JSON request or response message
        /// </summary>
        public const string SettingsJsonToken = "Settings";

        /// <summary>
        /// Json properties for protocl status API
        /// </summary>
        public const string OnlineProtocolInstanceIdList = "OnlineProtocolInstanceIdList";

        /// <summary>
        /// Json properties for protocl status API
        /// </summary>
        public const string OfflineProtocolInstanceIdList = "OfflineProtocolInstanceIdList";

        /// <summary>
        /// Count names used for bulk import results, beside ActionIdBulkImportDevices.
        /// </summary>
        public const string BulkImportDevicesTotalCount = "BulkImportDevicesTotalCount";

        public const string BulkImportDevicesFailureCount = "BulkImportDevicesFailureCount";
    }
}
