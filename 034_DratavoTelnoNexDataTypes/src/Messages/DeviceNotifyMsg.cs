/*
 * Carries a notification from or about a device: a notification type, the device id and key string
 * data. The payload is the type as an int, then the id, then the data. Reading replaces NotifyData
 * with the newly read key string instead of filling the constructor's instance.
 */
using System.Security.Cryptography;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
	public class DeviceNotifyMsg : Message
	{
		// Don't change the value as it is used for logging.
		public enum DeviceNotifyType
		{
			/// <summary>
			/// Values are sent as ints, so members must not be reordered. AddEventLogWithAck is 8
			/// and MalwareNotify is pinned to 10, so 9 is unused and every member after
			/// MalwareNotify counts up from 10.
			/// </summary>
			AddCustomLog,
			AppControlNotify,
			AddEventLog,
			AddDiscoveryLog,
			CallBlockNotify,
			AlertNotify,
			CustomAlertNotify,
			AddGenfenceLog,
			AddEventLogWithAck,
			MalwareNotify = 10,
			IntegratedAppSnapshot,
			EFOTANotify,
			ScanForOSUpdatesNotify,
			AndroidEnterpriseMigrationNotify,
			DeviceScriptExecutionStatusNotify,
			DeviceScriptExecutionOutputNotify,
			OfflineAppConfigFeedback,
			HubDocumentsDataNotify,
			AndroidAgentInitiatedLogoutNotify,
			SharedUserDetail,
			PlayIntegrity,
			DeviceRemoteLock,
			WinSandboxNotify,
			UninstallWindowsModernApplication,
			WinLocalUsersNotify,
			WinLoggedInUserDetails,
			AndroidDevicePinSetUpNotify,
			FailedInstallationStatus,
			MacApplicationInstallationStatus,
			SsoUserDetail,
			MicrosoftSsoSharedDeviceStatusNotify,
			WinServicesNotify,
			AgentLogUpdateNotify,
			WinGroupPolicyObjectsNotify,
			WinRegistryManagementNotify,
			EsimStatusNotify,
			AndroidCommonCriteriaStatusNotify,
			AppPolicyNotify,
			LockdownSyncUserDataNotify,
			LockdownIdpSsoCertDataNotify,
			DeploymentPolicyInstallation,
			StateStatusChanged,
			DeviceUserAction,
			PatchUpdateRollback,
			ResetEnterpriseAccountNotify
		}

		[MessageLog]
		public DeviceNotifyType NotifyType { get; set; }

		[MessageLog]
		public string DeviceId { get; set; }

		public DratavoKeyString NotifyData { get; private set; }

		public DeviceNotifyMsg() : base((int)MessageType.DeviceNotify) => NotifyData = new DratavoKeyString();

		public override void Clear()
		{
			base.Clear();
			DeviceId = null;
			NotifyData.Clear();
		}

		protected override void SerializePayload(DratavoStreamWriter writer)
		{
			writer.Write((int)NotifyType);
			writer.WriteDratavoString(DeviceId);
			writer.Write(NotifyData);
		}

		protected override void DeserializePayload(DratavoStreamReader reader)
		{
			NotifyType = (DeviceNotifyType)reader.ReadInt32();
			DeviceId = reader.ReadDratavoString();
			// After a read, NotifyData is the instance ReadKeyString returned, so references taken
			// before the read no longer point at the message's data.
			NotifyData = reader.ReadKeyString();
		}
	}
}
