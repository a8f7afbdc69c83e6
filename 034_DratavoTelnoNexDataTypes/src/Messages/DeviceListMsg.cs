/*
 * Carries a batch of device entries, each with online state, id, IP and extra key string data,
 * sent as one list. IsFull turns true once the list holds 1024 or more entries; adding more is not
 * blocked here.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
	public class DeviceListMsg : Message
	{
		public class DeviceInfo
		{
			public bool IsOnline;
			public string DeviceId;
			public string IP;
			public DratavoKeyString ExtraInfo;
		}

		private const int DEVICESINFOLIMIT = 1024;

		public bool IsFull => Devices.Count >= DEVICESINFOLIMIT;

		public List<DeviceInfo> Devices { get; private set; }

		public DeviceListMsg() : base((int)MessageType.DeviceList)
		{
			Devices = new List<DeviceInfo>();
		}

		public override void Clear()
		{
			base.Clear();
			Devices.Clear();
		}

		protected override void SerializePayload(DratavoStreamWriter writer) => writer.Write(Devices, (w, i) =>
		{			
			// For each entry the field order is online flag as an int, then id, IP and extra info,
			// and the reader lambda must follow it.
			w.Write(i.IsOnline ? 1 : 0);
			w.WriteDratavoString(i.DeviceId);
			w.WriteDratavoString(i.IP);
			w.Write(i.ExtraInfo);
		});

		/// <summary>
		/// Reading replaces the whole Devices list with a new one built entry by entry.
		/// </summary>
		protected override void DeserializePayload(DratavoStreamReader reader) => Devices = reader.ReadList(r => new DeviceInfo
		{
			IsOnline = r.ReadInt32() != 0,
			DeviceId = r.ReadDratavoString(),
			IP = r.ReadDratavoString(),
			ExtraInfo = r.ReadKeyString()
		});
	}
}
