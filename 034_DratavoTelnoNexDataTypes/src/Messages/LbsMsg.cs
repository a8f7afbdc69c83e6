/*
 * Carries location requests and reports, with a leading command byte deciding which fields follow.
 * LocateDevices, StartTrackingDevices and StopTrackingDevices carry a list of device ids, while
 * Locate and StartTracking carry only timing values. DeviceLocation carries a GpsLocation, and
 * LocationReport carries a device id followed by one. SerializePayload and DeserializePayload
 * mirror each other case by case, and StopTracking or any value outside the enum sends only the
 * command byte.
 */
using System.Collections.Generic;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    public class LbsMsg : Message
    {
        public LbsMsg()
            : base((int)MessageType.Lbs)
        {
        }

        public enum LbsType
        {
            LocateDevices = 0,
            StartTrackingDevices = 1,
            StopTrackingDevices = 2,
            DeviceLocation = 3,

            Locate = 4,
            StartTracking = 5,
            StopTracking = 6,
            LocationReport = 7,

        }

       [MessageLog]
       public LbsType Command { get; set; }

       [MessageLog]
       public string DeviceId { get; set; }

        public GpsLocation _location;

        [MessageLog]
        public GpsLocation Location
        {
            get
            {
                if (_location == null)
                {
                    // Created on first read, so the location cases of serialization and
                    // deserialization always have an instance even when none was assigned.
                    _location = new GpsLocation();
                }
                return _location;
            }
            set
            {
                _location = value;
            }
        }
        /// <summary>
        /// Frequency and Timeout are sent only by the commands that use them, and other commands
        /// ignore their values.
        /// </summary>
        public uint Frequency { get; set; }
        public uint Timeout { get; set; }
        public List<string> Devices { get; set; }

        public override void Clear()
        {
            base.Clear();
            Devices = null;
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            // The command is written as a single byte, so enum values must stay within 0 to 255.
            writer.Write((byte)Command);
            switch (Command)
            {
                case LbsType.LocateDevices:
                    // Each id is written with WriteDratavoString through the callback, and
                    // ReadList on the other side builds a new list from them.
                    writer.Write(Devices, (w, i) => w.WriteDratavoString(i));
                    writer.Write(Timeout);
                    break;

                case LbsType.StartTrackingDevices:
                    writer.Write(Devices, (w, i) => w.WriteDratavoString(i));
                    writer.Write(Frequency);
                    writer.Write(Timeout);
                    break;

                case LbsType.StopTrackingDevices:
                    writer.Write(Devices, (w, i) => w.WriteDratavoString(i));
                    break;

                case LbsType.DeviceLocation:
                    Location.Serialize(writer);
                    break;

                case LbsType.Locate:
                    writer.Write(Timeout);
                    break;

                case LbsType.StartTracking:
                    writer.Write(Frequency);
                    writer.Write(Timeout);
                    break;

                case LbsType.LocationReport:
                    writer.WriteDratavoString(DeviceId);
                    Location.Serialize(writer);
                    break;
            }
        }


        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            // The byte is cast straight to LbsType. An unknown value matches no case, so nothing
            // more is read.
            Command = (LbsType)reader.ReadByte();
            switch (Command)
            {
                case LbsType.LocateDevices:
                    Devices = reader.ReadList(r => r.ReadDratavoString());
                    Timeout = reader.ReadUInt32();
                    break;

                case LbsType.StartTrackingDevices:
                    Devices = reader.ReadList(r => r.ReadDratavoString());
                    Frequency = reader.ReadUInt32();
                    Timeout = reader.ReadUInt32();
                    break;

                case LbsType.StopTrackingDevices:
                    Devices = reader.ReadList(r => r.ReadDratavoString());
                    break;

                case LbsType.DeviceLocation:
                    // Deserialize fills the lazily created location, or one assigned earlier, in
                    // place.
                    Location.Deserialize(reader);
                    break;

                case LbsType.Locate:
                    Timeout = reader.ReadUInt32();
                    break;

                case LbsType.StartTracking:
                    Frequency = reader.ReadUInt32();
                    Timeout = reader.ReadUInt32();
                    break;

                case LbsType.LocationReport:
                    DeviceId = reader.ReadDratavoString();
                    Location.Deserialize(reader);
                    break;
            }
        }
    }
}
