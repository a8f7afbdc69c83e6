/*
 * Carries an administrative command aimed at a list of device ids, along with a server id, a
 * logical-id switch and extra key string data. The payload order is command, logical-id flag,
 * server id, device list, extra info, and DeserializePayload must read the fields in exactly that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
	public class DeviceAdminMsg : Message
	{
		// Don't change the value as it is used for logging.
		public enum DeviceAdminMsgType
		{
			/// <summary>
			/// Members are sent as their int position, so inserting or reordering entries changes
			/// the wire value of every later member.
			/// </summary>
			Unknown,
			DisconnectDevice,
			ReloadDeviceFromDB,
			ReloadDeviceScheduleFromDB,
			RefreshDeviceInfo,
			PushJobs,
			SyncFiles,
			ApplyChanges,
			PushConfigurations,
			ApDiscovery,
			ApPoll,
			ApUpdateDevice,
			ApPushConfigurations,
			ReloadDeviceFromDBAndApplyChanges,
			EnableDevice,
			DisableDevice,
			SyncOnDemandFiles,
			DeleteDevice,
			DeleteAgentlessIosDevice,
			/// <summary>
			/// The member is kept, with any use turned into a compile error, so that the members
			/// after it keep their numbers.
			/// </summary>
			[Obsolete("ReM scanner management is not supported anymore. Preserved to avoid breaking changes.", error: true)]
			ArchiveRemMessages,
			EnableAgentUpgrade,
			DisableAgentUpgrade,
			EnableElmUpgrade,
			DisableElmUpgrade,
			UnenrollDevice,
			UnenrollDeviceByUser,
			UnenrollDeviceByAdmin,
			UnenrollAgentlessIosDeviceByUser,
			UnenrollAgentlessIosDeviceByAdmin,
			ReloadAgentUpgradeRestrictions,
			InstallDevicePlugIn,
			UpdateDevicePlugIn,
			ReloadDeviceScheduleFromCache,
			WipeDevice,
			RequestXtremeHubCheckin,
			SyncChromeDevices,
			ReloadDeviceUserFromDB,
			XtremeHubInfoChanged,
			CaptureOsImage,
			DeployOsImage,
			TestOsImageRepoConnectivity
		}

		[MessageLog]
		public DeviceAdminMsgType Command { get; set; }

		public bool UsingLogicalId { get; set; }

		public int ServerId { get; set; }

		public List<string> Devices { get; set; }

		public DratavoKeyString ExtraInfo { get; set; }

		public DeviceAdminMsg() : base((int)MessageType.DeviceAdmin) { }

		public override void Clear()
		{
			base.Clear();
			Command = DeviceAdminMsgType.Unknown;
			Devices = null;
			ExtraInfo = null;
		}

		protected override void SerializePayload(DratavoStreamWriter writer)
		{
			writer.Write((int)Command);
			// The bool goes out as a full int, 1 or 0; on reading, any nonzero value counts as
			// true.
			writer.Write(UsingLogicalId ? 1 : 0);
			writer.Write(ServerId);
			// Each device id is written with the same string encoding that ReadList reads back per
			// item.
			writer.Write(Devices, (w, i) => w.WriteDratavoString(i));
			writer.Write(ExtraInfo);
		}

		protected override void DeserializePayload(DratavoStreamReader reader)
		{
			Command = (DeviceAdminMsgType)reader.ReadInt32();
			UsingLogicalId = reader.ReadInt32() != 0;
			ServerId = reader.ReadInt32();
			Devices = reader.ReadList(r => r.ReadDratavoString());
			ExtraInfo = reader.ReadKeyString();
		}
	}
}
