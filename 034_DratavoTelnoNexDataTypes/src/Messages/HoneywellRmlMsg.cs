/*
 * Wraps an RML payload in a message that holds a fixed header string, a protocol version, an
 * optional id and a subtype. It also carries device and configuration ids, chunk information from
 * SeriesData and a raw data buffer. Deserializing checks the header and version first and throws
 * InvalidDataException on a mismatch, so no further field is read from a foreign payload. Static
 * factory methods build each subtype. The constructors and Clear leave every field in the same
 * default state, with an empty data array and a fresh single-chunk SeriesData.
 */
using System;
using System.IO;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    /// <summary>
    ///     ReM scanner management is not supported anymore.
    ///     Preserved to avoid breaking changes.
    /// </summary>
    [Obsolete("ReM scanner management is not supported anymore. Preserved to avoid breaking changes.", 
        error: false)]
    public class HoneywellRmlMsg : Message
    {
        public enum RmlMsgType
        {
            RegularRml = 0x0000,
            RequestRestartRPA = 0x0002,
            ErrorCannotSendMessageToRpa = 0x0004,
            MessageProcessed = 0x0007,
            RequestConfigID = 0x0008
        }

        /// <summary>
        /// Written after the header and compared on read, so changing it makes this side reject
        /// every payload that carries the previous value.
        /// </summary>
        public const int MessageProtocolVersion = 6;
        private const string CommunicationProtocolStartString = "RML#";
        /// <summary>
        /// Backing field for RmlId. The constructors, Clear and DeserializePayload write it
        /// directly, which lets them set IsRmlIdSet separately.
        /// </summary>
        private int _rmlId;

        public HoneywellRmlMsg() :
            base((int)MessageType.HoneywellRml)
        {
            IsRmlIdSet = false;

            _rmlId = 0;
            MsgType = RmlMsgType.RegularRml;
            DeviceId = null;
            ConfigId = null;
            SerialData = new SeriesData();
            Data = new byte[0];
        }

        public HoneywellRmlMsg(SeriesData sd, string deviceId) :
            base((int)MessageType.HoneywellRml)
        {
            IsRmlIdSet = false;
            _rmlId = 0;
            MsgType = RmlMsgType.RegularRml;
            DeviceId = deviceId;
            ConfigId = null;
            SerialData = sd;
            Data = new byte[0];
        }

        public HoneywellRmlMsg(RmlMsgType msgType) :
            base((int)MessageType.HoneywellRml)
        {
            IsRmlIdSet = false;
            _rmlId = 0;
            MsgType = msgType;
            DeviceId = null;
            ConfigId = null;
            SerialData = new SeriesData();
            Data = new byte[0];
        }

        /// <summary>
        /// Records whether an id was assigned through RmlId, so an id of 0 can be told apart from
        /// no id. It is sent as 1 or 0 ahead of the id itself.
        /// </summary>
        public bool IsRmlIdSet { get; private set; }

        [MessageLog]
        public int RmlId
        {
            get => _rmlId;
            // Setting RmlId, even to 0, marks the id as present, and the object initializers in
            // the factory methods rely on this.
            set
            {
                _rmlId = value;
                IsRmlIdSet = true;
            }
        }

        [MessageLog]
        public RmlMsgType MsgType { get; private set; }

        [MessageLog]
        public string DeviceId { get; set; }

        public string ConfigId { get; set; }

        public SeriesData SerialData { get; private set; }

        public byte[] Data { get; private set; }

        public static HoneywellRmlMsg CreateRequestRestartRpaType() =>
            new HoneywellRmlMsg(RmlMsgType.RequestRestartRPA);

        public static HoneywellRmlMsg CreateErrorCannotSendMessageToRpaType(string deviceId) =>
            new HoneywellRmlMsg(RmlMsgType.ErrorCannotSendMessageToRpa)
            {
                DeviceId = deviceId
            };

        /// <summary>
        /// processedMessageId goes through RmlId, so the result has IsRmlIdSet true even when the
        /// id is 0.
        /// </summary>
        public static HoneywellRmlMsg CreateMessageProcessedType(int processedMessageId) =>
            new HoneywellRmlMsg(RmlMsgType.MessageProcessed)
            {
                RmlId = processedMessageId
            };

        public static HoneywellRmlMsg CreateRequestConfigurationIdType(string configId) =>
            new HoneywellRmlMsg(RmlMsgType.RequestConfigID)
            {
                ConfigId = configId
            };

        /// <summary>
        /// Produces a RegularRml message with IsRmlIdSet true. Data refers to the caller's array
        /// itself, not a copy.
        /// </summary>
        public static HoneywellRmlMsg CreateMessageWithBufferAndId(byte[] buffer, int id) =>
            new HoneywellRmlMsg
            {
                RmlId = id,
                Data = buffer
            };

        /// <summary>
        /// Gives the same result as CreateMessageWithBufferAndId. The subtype stays RegularRml, so
        /// this kind of message is not marked in the message itself.
        /// </summary>
        public static HoneywellRmlMsg CreateHeartbeatMessage(byte[] buffer, int id)
        {
            return CreateMessageWithBufferAndId(buffer, id);
        }

        /// <summary>
        /// Also identical to CreateMessageWithBufferAndId, with the subtype left as RegularRml.
        /// </summary>
        public static HoneywellRmlMsg CreateDisconnectionMessage(byte[] buffer, int id)
        {
            return CreateMessageWithBufferAndId(buffer, id);
        }

        /// <summary>
        /// Replaces the chunk info, device id and buffer, and leaves the id, subtype and ConfigId
        /// as they are.
        /// </summary>
        public void SetData(SeriesData sd, string deviceId, byte[] buffer)
        {
            SerialData = sd;
            DeviceId = deviceId;
            Data = buffer;
        }

        public override void Clear()
        {
            base.Clear();

            IsRmlIdSet = false;

            _rmlId = 0;
            MsgType = RmlMsgType.RegularRml;
            DeviceId = null;
            ConfigId = null;
            SerialData = new SeriesData();
            Data = new byte[0];
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.WriteDratavoString(CommunicationProtocolStartString);
            writer.Write(MessageProtocolVersion);
            // IsRmlIdSet and IsLast are sent as 32-bit ints of 1 or 0, and the reader treats any
            // nonzero value as true.
            writer.Write(IsRmlIdSet ? 1 : 0);
            writer.Write(_rmlId);
            writer.Write((int)MsgType);
            writer.WriteDratavoString(DeviceId);
            writer.WriteDratavoString(SerialData.UniqueId);
            writer.Write(SerialData.IsLast ? 1 : 0);
            writer.Write(SerialData.ChunkNumber);
            writer.WriteBlob(Data);
            writer.WriteDratavoString(ConfigId);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            string headerDescriptor = reader.ReadDratavoString();

            if (headerDescriptor != CommunicationProtocolStartString)
            {
                throw new InvalidDataException(
                    $"RML COMM message has invalid header: {headerDescriptor}");
            }

            int protocolVersion = reader.ReadInt32();
            if (protocolVersion != MessageProtocolVersion)
            {
                throw new InvalidDataException(
                    $"RML COMM message has invalid version {protocolVersion}, expect {MessageProtocolVersion}");
            }

            IsRmlIdSet = reader.ReadInt32() != 0;
            _rmlId = reader.ReadInt32();
            MsgType = (RmlMsgType)reader.ReadInt32();
            DeviceId = reader.ReadDratavoString();
            // The chunk fields are written into the existing SerialData. A SeriesData passed to
            // the constructor or to SetData is therefore modified in place by a later deserialize.
            SerialData.UniqueId = reader.ReadDratavoString();
            SerialData.IsLast = reader.ReadInt32() != 0;
            SerialData.ChunkNumber = reader.ReadUInt32();
            Data = reader.ReadBlob();
            ConfigId = reader.ReadDratavoString();
        }

        public class SeriesData
        {
            /// <summary>
            /// Identifies the series a chunk belongs to, and the parameterless constructor leaves
            /// it null.
            /// </summary>
            public string UniqueId;

            public bool IsLast;

            public uint ChunkNumber;

            public SeriesData(string uniqueId)
            {
                IsLast = false;
                UniqueId = uniqueId;
            }

            /// <summary>
            /// A parameterless SeriesData describes a lone chunk, with IsLast true and ChunkNumber
            /// 0. The constructor that takes an id starts with IsLast false instead.
            /// </summary>
            public SeriesData()
            {
                IsLast = true;
            }
        }
    }
}
