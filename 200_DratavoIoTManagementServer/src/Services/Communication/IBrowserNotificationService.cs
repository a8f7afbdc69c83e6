using Microsoft.AspNetCore.Server.Kestrel.Core.Internal.Http;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Services.Database;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.TransactionEngine.Communication;
using System;
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Services.Communication
{
    /// <summary>
    /// Pushes server events to connected browsers. Wherever a user id is nullable, null means
    /// broadcast to all users.
    /// </summary>
    public interface IBrowserNotificationService : IDisposable
    {
        /// <summary>
        /// Starts the notification pipeline.
        /// </summary>
        void Run();
        /// <summary>
        /// Awaitable so that the notice can go out before the web server stops. The flag tells
        /// browsers the stop is part of a failover switch.
        /// </summary>
        Task SendImmediateWebServerStoppingNotificationAsync(bool isDueToFailoverSwitch);
        /// <summary>
        /// The devices and types lists describe the new devices found on the given protocol
        /// instance.
        /// </summary>
        void SendNewDevicesNotification(IList<string> devices, IList<string> types, string protocolAdapter, string protocol, string protocolInstance);

        /// <summary>
        /// Announces that an API was registered for the given protocol instance.
        /// </summary>
        void SendApiRegisteredNotification(string protocolAdapter, string protocol, string protocolInstance);

        /// <summary>
        /// Forwards a custom alert raised by a protocol adapter.
        /// </summary>
        void SendProtocolAdapterCustomAlertNotification(PACustomAlertMessage paCustomAlertMessage, string protocolAdapter,
            string protocol);

        /// <summary>
        /// Notify about new unidentified devices in Network Inventory
        /// </summary>
        /// <param name="devices">Unidentified devices</param>
        /// <param name="protocolAdapter">Protocol Adapter</param>
        /// <param name="protocol">Protocol</param>
        /// <param name="protocolInstance">Protocol Instance</param>
        void SendUnidentifiedDevicesNotification(IList<string> devices, string protocolAdapter, string protocol,
            string protocolInstance);

        /// <summary>
        /// Sends a notification message with the Protocol Adapter name, Management Server state and message.
        /// The sent data is to be used in the dashboard widget.
        /// </summary>
        /// <param name="protocolAdapter">Protocol Adapter</param>
        /// <param name="messageType">Notification message type</param>
        void SendProtocolAdapterConnectionNotification(ProtocolAdapter protocolAdapter, BrowserNotificationType messageType);

        /// <summary>
        /// Notifies subscribers about a response to protocol adapter action.
        /// </summary>
        /// <param name="response">Denotes the outcome of the action performed</param>
        /// <param name="protocolAdapterId">Id of the protocol adapter on which the action was performed</param>
        /// <param name="protocolAdapter">Name of the protocol adapter on which the action was performed</param>
        /// <param name="protocol">Protocol name associated with the action tried to execute. Might be null in case of a PA action.</param>
        /// <param name="protocolInstance">Protocol instance name tried to execute the action</param>
        /// <param name="userId">User id of the user for whom the notification will be bound. Event would be broadcast to all users if it is null.</param>
        void SendProtocolActionResponseNotification(ActionResponse response, int? protocolAdapterId, string protocolAdapter, string protocol, string protocolInstance, int? userId);

        /// <summary>
        /// Sends a protocol action notification to all users
        /// </summary>
        /// <param name="browserNotificationType">A type of the browser notification</param>
        /// <param name="action">Name of the action</param>
        /// <param name="protocolAdapterId">Id of the protocol adapter</param>
        /// <param name="protocolAdapter">Name of the Protocol Adapter</param>
        /// <param name="protocol">Protocol name</param>
        /// <param name="protocolInstance">Protocol Instance</param>
        /// <param name="userId">User id of the user for whom the notification will be bound. Event would be broadcast to all users if it is null.</param>
        void SendProtocolActionNotification(BrowserNotificationType browserNotificationType, string action, int protocolAdapterId, string protocolAdapter, string protocol, string protocolInstance, int? userId);

        /// <summary>
        /// Sends a protocol action notification to all users
        /// </summary>
        /// <param name="browserNotificationType">A type of the browser notification</param>
        /// <param name="action">Name of the action</param>
        /// <param name="protocolAdapterId">Id of the protocol adapter</param>
        /// <param name="protocolAdapter">Name of the Protocol Adapter</param>
        /// <param name="userId">User id of the user for whom the notification will be bound. Event would be broadcast to all users if it is null.</param>
        /// <param name="actionMessage">Message presenting sent action information</param>
        void SendProtocolActionNotification(BrowserNotificationType browserNotificationType, string action, int protocolAdapterId, string protocolAdapter, int? userId, string actionMessage = null);


        /// <summary>
        /// Sends the information about the response for the device action and data 
        /// </summary>
        /// <param name="response">Denotes the outcome of the action performed</param>
        /// <param name="deviceId">System device Id</param>
        /// <param name="deviceName">Name of the Device</param>
        /// <param name="type">Device Type</param>
        /// <param name="protocolAdapter">Protocol Adapter</param>
        /// <param name="protocol">Protocol</param>
        /// <param name="protocolInstance">Protocol Instance</param>
        /// <param name="transactionId">Transaction id</param>
        /// <param name="userId">User id of the user for whom the notification will be bound. Event would be broadcast to all users if it is null.</param>
        void SendDeviceActionResponseNotification(ActionResponse response, int deviceId, string deviceName, string type,
            string protocolAdapter, string protocol, string protocolInstance, uint transactionId, int? userId);

        /// <summary>
        /// Same as SendDeviceActionResponseNotification, but it always broadcasts and carries no
        /// transaction id.
        /// </summary>
        void SendDeviceActionResponseNotificationToAllUsers(ActionResponse response, int deviceId, string deviceName, string type,
            string protocolAdapter, string protocol, string protocolInstance);

        /// <summary>
        /// Sends the information about the different sort of events, such as store creation and removal etc, to all the users
        /// </summary>
        void SendSimpleNotification(BrowserNotificationType id);
        /// <summary>
        /// Targets one user only. SendSimpleNotification goes to everyone.
        /// </summary>
        void SendSimpleNotificationToUser(BrowserNotificationType id, int userId);

        /// <summary>
        /// Broadcast error variant that carries an error code and a message.
        /// </summary>
        void SendSimpleErrorNotification(BrowserNotificationType id, ErrorCode errorCode, string errorMsg);
        /// <summary>
        /// A null userId broadcasts. The optional names only add context to the message and may be
        /// left null.
        /// </summary>
        void SendSimpleErrorNotificationToUser(BrowserNotificationType id, int? userId, ErrorCode errorCode, string errorMsg, 
            string deviceName = null, string actionName = null, string groupName = null, string deviceType = null, string protocolAdapter = null); 

        /// <summary>
        /// Sends notification to refresh the list of updated devices.
        /// </summary>
        void SendPushNotificationForDevicesUpdate(List<int> deviceIds, List<int> userIds, List<string> propertyIds);

        /// <summary>
        /// Sends notification with license usage exceeding the set warning threshold or license limit
        /// </summary>
        /// <param name="licenseThreshold">Denotes whether the notification is for a threshold warning or threshold breach.</param>
        /// <param name="totalLicenseLimit">The total number of licenses allowed.</param>
        /// <param name="thresholdCount">The number of licenses reserved to trigger warning threshold</param>
        /// <param name="approvedDeviceCount">The number of approved devices</param>
        void SendLicenseThresholdBreachNotification(BrowserNotificationType licenseThreshold, int totalLicenseLimit, int thresholdCount, int approvedDeviceCount);

        /// <summary>
        /// Used to send push notifications with update stored properties message type
        /// </summary>
        /// <param name="deviceTypeIds">deviceTypeIds</param>
        void SendStoredPropertyUpdateMessageToAllUsers(List<int> deviceTypeIds);

        /// <summary>
        /// Sends notification of the result of search in network-inventory
        /// </summary>
        /// <param name="reportId">Report id</param>
        /// <param name="reportName">Report name</param>
        /// <param name="foundCount">Result devices count</param>
        /// <param name="newCount">New devices count</param>
        /// <param name="failPaCount">Problem PA count</param>
        /// <param name="userId">User id</param>
        /// <param name="prevSearchTime">Previous search time if event even raise from restore process</param>
        void SendNetworkInventorySearchFinished(int reportId, string reportName, int foundCount, int newCount,
            int failPaCount, int userId, DateTimeOffset? prevSearchTime);

        /// <summary>
        /// Notify a message of corrupted appSettings
        /// </summary>
        /// <param name="errors">list of settingError</param>
        void SendSettingsCorruptedNotifcation(List<SettingRetrievalError> errors);

        /// <summary>
        /// Notifies subscribers about bulk import devices finished of protocol
        /// </summary>
        /// <param name="totalCount">Total devices count</param>
        /// <param name="failureCount">Failure count</param>
        /// <param name="detailMessage">Finish message with detail information</param>
        /// <param name="protocolAdapter">Protocol adapter</param>
        /// <param name="protocol">Protocol</param>
        void SendProtocolBulkImportDevicesFinishedNotification(int totalCount, int failureCount,
            string detailMessage, string protocolAdapter, string protocol);

        /// <summary>
        /// Log out all users or certain users with an explanation why 'force log out' has been applied.
        /// This will be captured by event hub to trigger pop up message and end the session.
        /// </summary>
        void SendLogoffUsersRequest();
        /// <summary>
        /// A call with no arguments binds to the parameterless overload above, not to this one.
        /// Default userIds and explanation are null.
        /// </summary>
        void SendLogoffUsersRequest(IEnumerable<int> userIds = default, string explanation = default);

        /// <summary>
        /// Sends information that device certs were updated with certain action or config
        /// </summary>
        /// <param name="deviceIds">Updated device ids</param>
        /// <param name="userId">User id who started the action or config</param>
        void SendDeviceCertsUpdateNotification(List<int> deviceIds, int? userId);

        /// <summary>
        /// Sends information that the configuration has been applied
        /// </summary>
        /// <param name="configurationName">Configuration name</param>
        /// <param name="deviceCount">Updated device count</param>
        /// <param name="userId">User id who started the config</param>
        void SendActionConfigurationHasApplied(string configurationName, int deviceCount, int userId);

        /// <summary>
        /// Sends the information about the response for the device action and data 
        /// </summary>
        /// <param name="actionName">Denotes action name the action performed</param>
        /// <param name="errorMsg">Denotes error msg of the action performed</param>
        /// <param name="deviceIds">System device Id</param>
        /// <param name="deviceNames">Name of the Device</param>
        /// <param name="type">Device Type</param>
        /// <param name="protocolAdapterName">Protocol Adapter</param>
        /// <param name="protocolName">Protocol</param>
        /// <param name="protocolInstanceName">Protocol Instance</param>
        /// <param name="userId">User id of the user for whom the notification will be bound. Event would be broadcast to all users if it is null.</param>
        void SendDeviceActionFailNotification(string actionName, string errorMsg, List<int> deviceIds, List<string> deviceNames, string type,
            string protocolAdapterName, string protocolName, string protocolInstanceName, int? userId);
    }
}
