/*
 * Server status report holding identity and state, server time, load counters, a list of client
 * connection records and a tick value. The wire order differs from the property order: ServerId
 * comes before ServerStatus, and SelectedSystemTick comes last, after the list. Each
 * ClientConnectionInfo writes and reads itself through its own Serialize and Deserialize, which
 * the list helpers invoke once per element. Clear drops the list; the other properties are not
 * touched by this override.
 */
using System;
using System.Collections.Generic;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    public class ServerStatusMsg : Message
    {
        public ServerStatusMsg()
            : base((int)MessageType.ServerStatus)
        { }

        [MessageLog]
        public int ServerStatus { get; set; }

        [MessageLog]
        public DateTime ServerTime { get; set; }

        [MessageLog]
        public int ServerId { get; set; }

        [MessageLog]
        public int OnlineDeviceCount { get; set; }

        [MessageLog]
        public int WorkerThreadCount { get; set; }

        [MessageLog]
        public int QueueLength { get; set; }

        [MessageLog]
        public uint SelectedSystemTick { get; set; }

        public List<ClientConnectionInfo> ClientInfoList { get; set; }

        public override void Clear()
        {
            base.Clear();
            ClientInfoList = null;
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.Write(ServerId);
            writer.Write(ServerStatus);
            writer.Write(ServerTime);
            writer.Write(OnlineDeviceCount);
            writer.Write(WorkerThreadCount);
            writer.Write(QueueLength);
            // Each element serializes itself into this same writer, so the reader must rebuild
            // elements in the same order and format.
            writer.Write(ClientInfoList, (w, i) => i.Serialize(w));
            writer.Write(SelectedSystemTick);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            ServerId = reader.ReadInt32();
            ServerStatus = reader.ReadInt32();
            ServerTime = reader.ReadDateTime();
            OnlineDeviceCount = reader.ReadInt32();
            WorkerThreadCount = reader.ReadInt32();
            QueueLength = reader.ReadInt32();
            // A fresh ClientConnectionInfo is created for every element, and the returned list
            // replaces any previous one.
            ClientInfoList = reader.ReadList(r =>
            {
                ClientConnectionInfo info = new ClientConnectionInfo();
                info.Deserialize(r);
                return info;
            });

            // Must remain after the list to match the writer's order.
            SelectedSystemTick = reader.ReadUInt32();
        }
    }
}
