/*
 * Reports a device's status: its id, online and relocation state, device type and mode, extra key
 * string data, and a set of status flags. Each boolean flag property reads or updates one bit of
 * Status and leaves the other bits untouched. The payload starts with Status as a uint, then the
 * two bools as ints, then type, mode, id and extra info, and the reader consumes them in that
 * order.
 */
using System;
using System.Security.Cryptography;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
	public class DeviceStatusMsg : Message
	{
		/// <summary>
		/// Flag values are single bits combined with OR; Status travels as the raw uint, so bit
		/// positions must not change.
		/// </summary>
		[Flags]
		public enum StatusFlags : uint
		{
			None = 0,
			OnlineStatusFlag = 1,
			DeviceInfoStatusFlag = 2,
			PackageInfoStatusFlag = 4,
			RelocationStatusFlag = 32,
			RemoteControlSessionStatusFlag = 64,
			XtremeHubInfoStatusFlag = 128,
			ReloadDeviceUserFlag = 256
		}

		[MessageLog]
		public string DeviceId { get; set; }

		/// <summary>
		/// IsOnline is a separate field sent on its own, independent of the OnlineStatusFlag bit in
		/// Status.
		/// </summary>
		public bool IsOnline { get; set; }

		public bool IsRelocated { get; set; }

		public int DeviceType { get; set; }

		public int DeviceMode { get; set; }

		public StatusFlags Status { get; set; }

		public bool OnlineStatus
		{
			get => (Status & StatusFlags.OnlineStatusFlag) != 0;
			// Setting ORs the bit in and clearing ANDs with its complement; with Status 0x41,
			// clearing this flag leaves 0x40, so RemoteControlSessionStatus stays true.
			set
			{
				if (value)
				{
					Status |= StatusFlags.OnlineStatusFlag;
				}
				else
				{
					// The AND clears only this bit.
					Status &= unchecked(~StatusFlags.OnlineStatusFlag);
				}
			}
		}

		public bool DeviceInfoStatus
		{
			get => (Status & StatusFlags.DeviceInfoStatusFlag) != 0;
			set
			{
				if (value)
				{
					Status |= StatusFlags.DeviceInfoStatusFlag;
				}
				else
				{
					Status &= unchecked(~StatusFlags.DeviceInfoStatusFlag);
				}
			}
		}

		public bool PackageInfoStatus
		{
			get => (Status & StatusFlags.PackageInfoStatusFlag) != 0;
			set
			{
				if (value)
				{
					Status |= StatusFlags.PackageInfoStatusFlag;
				}
				else
				{
					Status &= unchecked(~StatusFlags.PackageInfoStatusFlag);
				}
			}
		}

		public bool RelocationStatus
		{
			get => (Status & StatusFlags.RelocationStatusFlag) != 0;
			set
			{
				if (value)
				{
					Status |= StatusFlags.RelocationStatusFlag;
				}
				else
				{
					Status &= unchecked(~StatusFlags.RelocationStatusFlag);
				}
			}
		}

		public bool RemoteControlSessionStatus
		{
			get => (Status & StatusFlags.RemoteControlSessionStatusFlag) != 0;
			set
			{
				if (value)
				{
					Status |= StatusFlags.RemoteControlSessionStatusFlag;
				}
				else
				{
					Status &= unchecked(~StatusFlags.RemoteControlSessionStatusFlag);
				}
			}
		}

		public bool XtremeHubInfoStatus
		{
			get => (Status & StatusFlags.XtremeHubInfoStatusFlag) != 0;
			set
			{
				if (value)
				{
					Status |= StatusFlags.XtremeHubInfoStatusFlag;
				}
				else
				{
					Status &= unchecked(~StatusFlags.XtremeHubInfoStatusFlag);
				}
			}
		}

		public bool IsDeviceUserReloaded
		{
			get => (Status & StatusFlags.ReloadDeviceUserFlag) != 0;
			set
			{
				if (value)
				{
					Status |= StatusFlags.ReloadDeviceUserFlag;
				}
				else
				{
					Status &= unchecked(~StatusFlags.ReloadDeviceUserFlag);
				}
			}
		}

		public DratavoKeyString ExtraInfo { get; set; }

		public DeviceStatusMsg() : base((int)MessageType.DeviceStatus) { }

		public override void Clear()
		{
			base.Clear();
			Status = StatusFlags.None;
			DeviceId = null;
			ExtraInfo = null;
		}

		protected override void SerializePayload(DratavoStreamWriter writer)
		{
			writer.Write((uint) Status);
			// Booleans go out as full ints, 1 or 0; reading treats any nonzero value as true.
			writer.Write(IsOnline ? 1 : 0);
			writer.Write(IsRelocated ? 1 : 0);
			writer.Write(DeviceType);
			writer.Write(DeviceMode);
			writer.WriteDratavoString(DeviceId);
			writer.Write(ExtraInfo);
		}

		protected override void DeserializePayload(DratavoStreamReader reader)
		{
			// The raw uint is cast back without checks, so bits this enum does not name are kept
			// as they were sent.
			Status = (StatusFlags)reader.ReadUInt32();
			IsOnline = reader.ReadInt32() != 0;
			IsRelocated = reader.ReadInt32() != 0;
			DeviceType = reader.ReadInt32();
			DeviceMode = reader.ReadInt32();
			DeviceId = reader.ReadDratavoString();
			ExtraInfo = reader.ReadKeyString();
		}
	}
}
