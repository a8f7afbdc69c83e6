/*
 * Declares the push channel to browser users. There are typed notifications for devices, protocol
 * adapters, actions, licensing, settings, certificates, inventory and logoff, sent either to all
 * users or to one user.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.TransactionEngine.Communication;
using System;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Communication
{
	public interface IBrowserNotificationService : IDisposable
	{
		/// <summary>
		/// Starts the service; the many notification sends are synchronous and return nothing.
		/// </summary>
		void Run();

		/// <summary>
		/// Asynchronous, unlike the other sends, so a caller can wait for the stopping notice to be
		/// dispatched. The flag tells whether the stop is caused by a failover switch.
		/// </summary>
		Task SendImmediateWebServerStoppingNotificationAsync(bool isDueToFailoverSwitch);

		void SendNewDevicesNotification(IList<string> devices, IList<string> types, string protocolAdapter, string protocol, string protocolInstance);

		void SendApiRegisteredNotification(string protocolAdapter, string protocol, string protocolInstance);

		void SendProtocolAdapterCustomAlertNotification(PACustomAlertMessage paCustomAlertMessage, string protocolAdapter, string protocol);

		void SendUnidentifiedDevicesNotification(IList<string> devices, string protocolAdapter, string protocol, string protocolInstance);

		void SendProtocolAdapterConnectionNotification(ProtocolAdapter protocolAdapter, BrowserNotificationType messageType);

		/// <summary>
		/// A null userId leaves the notification without a target user.
		/// </summary>
		void SendProtocolActionResponseNotification(ActionResponse response, int? protocolAdapterId, string protocolAdapter, string protocol, string protocolInstance, int? userId);

		void SendProtocolActionNotification(BrowserNotificationType browserNotificationType, string action, int protocolAdapterId, string protocolAdapter, string protocol, string protocolInstance, int? userId);

		/// <summary>
		/// This overload identifies the adapter without protocol details and can carry an optional
		/// action message.
		/// </summary>
		void SendProtocolActionNotification(BrowserNotificationType browserNotificationType, string action, int protocolAdapterId, string protocolAdapter, int? userId, string actionMessage = null);

		void SendDeviceActionResponseNotification(ActionResponse response, int deviceId, string deviceName, string type, string protocolAdapter,
			string protocol, string protocolInstance, uint transactionId, int? userId);

		/// <summary>
		/// Device and error code are nullable, so the result can describe an action without a
		/// device or without an error code. groupName is optional.
		/// </summary>
		void SendGlobalActionResultNotification(bool success, string description, int? deviceId, string deviceName, string actionName, int? userId, ErrorCode? errorCode, string groupName = null);

		/// <summary>
		/// Same data as the per-user device response, but without a user id, for broadcast to every
		/// user.
		/// </summary>
		void SendDeviceActionResponseNotificationToAllUsers(ActionResponse response, int deviceId, string deviceName, string type, string protocolAdapter,
			string protocol, string protocolInstance);

		void SendSimpleNotification(BrowserNotificationType id);

		void SendSimpleNotificationToUser(BrowserNotificationType id, int userId);

		/// <summary>
		/// The ...ToUser variant below adds optional context fields such as device name, action,
		/// group, device type and adapter.
		/// </summary>
		void SendSimpleErrorNotification(BrowserNotificationType id, ErrorCode errorCode, string errorMsg);

		void SendSimpleErrorNotificationToUser(BrowserNotificationType id, int? userId, ErrorCode errorCode, string errorMsg,
			string deviceName = null, string actionName = null, string groupName = null, string deviceType = null, string protocolAdapter = null);

		/// <summary>
		/// Takes device, user and property id sets, so a single update can cover several devices
		/// and users at once.
		/// </summary>
		void SendPushNotificationForDevicesUpdate(IEnumerable<int> deviceIds, IEnumerable<int> userIds, IEnumerable<string> propertyIds);

		/// <summary>
		/// Carries the total licence limit, the threshold count and the current approved device
		/// count so the message can show them together.
		/// </summary>
		void SendLicenseThresholdBreachNotification(BrowserNotificationType licenseThreshold, int totalLicenseLimit, int thresholdCount,
			int approvedDeviceCount);

		void SendStoredPropertyUpdateMessageToAllUsers(List<int> deviceTypeIds);

		/// <summary>
		/// A null prevSearchTime means no earlier search time is supplied.
		/// </summary>
		void SendNetworkInventorySearchFinished(int reportId, string reportName, int foundCount, int newCount, int failPaCount, int userId, DateTimeOffset? prevSearchTime);

		void SendSettingsCorruptedNotifcation(List<SettingRetrievalError> errors);

		void SendProtocolBulkImportDevicesFinishedNotification(int totalCount, int failureCount, string detailMessage, string protocolAdapter, string protocol);

		/// <summary>
		/// Combined with the overload below, which has all-optional arguments, a call with no
		/// arguments binds to this parameterless method.
		/// </summary>
		void SendLogoffUsersRequest();

		void SendLogoffUsersRequest(IEnumerable<int> userIds = null, string explanation = null);

		void SendDeviceCertsUpdateGeneratedNotification(int deviceId, string firstDeviceName, int? userId);

		void SendDeviceCertsUpdateNotification(int deviceId, string deviceName, int? userId);

		void SendActionConfigurationHasApplied(string configurationName, int deviceCount, int userId);

		void SendDeviceActionFailNotification(string actionName, string errorMsg, List<int> deviceIds, List<string> deviceNames, 
			string type, string protocolAdapterName, string protocolName, string protocolInstanceName, int? userId);
	}
}
