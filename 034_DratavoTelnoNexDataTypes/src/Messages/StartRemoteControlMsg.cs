/*
 * Request that opens a remote control session, with two wire layouts after DeviceId. The legacy
 * layout is stage, a force flag, four connection ints, then an optional timeout and token. The
 * current layout is user name, stage, two connection ids, timeout, connection type and a flag
 * word, followed by optional blocks that the flag word selects. The m_flags word backs every
 * boolean flag property, so setting those properties decides which blocks are written, and
 * received flags decide which blocks are read. Under comm version 213 the payload is probed before
 * parsing to decide whether it is legacy. ExtraData holds a chain of embedded pocket records that
 * the Embed methods append to and the Extract methods search.
 */
using System;
using System.IO;
using System.Text.Json.Serialization;
using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.JsonConverters;
using Dratavo.Comm.Protocol.RemoteControl.Web.Messages;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    public class StartRemoteControlMsg : Message
    {
        /// <summary>
        /// Bits of m_flags: 0x01 and 0x02, then 0x10 through 0x200. On the current layout the whole
        /// word is sent as one uint.
        /// </summary>
        private const uint FLAG_SOFT_RESET = 0x01;
        private const uint FLAG_FORCE_REMOTE_CONTROL = 0x02;
        private const uint FLAG_CONTAINS_COMMANDS = (1 << 4);
        private const uint FLAG_REQUEST_SCREEN_INFO = (1 << 5);
        private const uint FLAGS_REQUEST_MODEL_INFO = (1 << 6);
        private const uint FLAG_CONTAINS_SESSION_ID = (1 << 7);
        private const uint FLAG_RECORD_SERVICE = (1 << 8);
        private const uint FLAG_VIDEO_RECORDING = (1 << 9);

        /// <summary>
        /// Type byte of the embedded init record inside ExtraData, used for both the request and
        /// the response.
        /// </summary>
        private const int POCKET_REQUEST_INIT = 1;

        /// <summary>
        /// Single backing word for all the flag properties.
        /// </summary>
        private uint m_flags;

        public StartRemoteControlMsg()
            : base((int)MessageType.StartRemoteControl)
        {
            // Connections gets exactly four slots because the legacy layout always writes and
            // reads four ints.
            Priority = MessageHeader.MessagePriority.High;
            Connections = new int[4];
        }

        [MessageLog]
        public string DeviceId { get; set; }

        [MessageLog]
        public string UserName { get; set; }

        [MessageLog]
        public int Stage { get; set; }

        public int Timeout { get; set; }

        public DataConnectionType ConnectionType { get; set; }

        /// <summary>
        /// On the legacy layout this bit is written as the int after Stage, as 1 or 0.
        /// </summary>
        public bool SoftReset
        {
            get { return Extension.TestBit(m_flags, FLAG_SOFT_RESET); }
            set { Extension.SetBit(ref m_flags, FLAG_SOFT_RESET, value); }
        }

        /// <summary>
        /// When a legacy payload is read, this is set from the int after Stage, where any non-zero
        /// value means true.
        /// </summary>
        public bool ForceRemoteControl
        {
            get { return Extension.TestBit(m_flags, FLAG_FORCE_REMOTE_CONTROL); }
            set { Extension.SetBit(ref m_flags, FLAG_FORCE_REMOTE_CONTROL, value); }
        }

        /// <summary>
        /// On the current layout, ExtraData is written and read only when this bit is set. The
        /// Embed methods do not set it.
        /// </summary>
        public bool ContainsCommands
        {
            get { return Extension.TestBit(m_flags, FLAG_CONTAINS_COMMANDS); }
            set { Extension.SetBit(ref m_flags, FLAG_CONTAINS_COMMANDS, value); }
        }

        /// <summary>
        /// Adds width, height and rotation to the current layout, and lets ExtractInitResponse fill
        /// in screen info that the response lacks.
        /// </summary>
        public bool RequestScreenInfo
        {
            get { return Extension.TestBit(m_flags, FLAG_REQUEST_SCREEN_INFO); }
            set { Extension.SetBit(ref m_flags, FLAG_REQUEST_SCREEN_INFO, value); }
        }

        /// <summary>
        /// Adds DeviceModel to the current layout, and lets ExtractInitResponse copy it into a
        /// response that lacks model info.
        /// </summary>
        public bool RequestModelInfo
        {
            get { return Extension.TestBit(m_flags, FLAGS_REQUEST_MODEL_INFO); }
            set { Extension.SetBit(ref m_flags, FLAGS_REQUEST_MODEL_INFO, value); }
        }

        /// <summary>
        /// Serialization recomputes this bit from MobiControlSessionId; deserialization takes it
        /// from the received flag word.
        /// </summary>
        public bool ContainsSessionId
        {
            get { return Extension.TestBit(m_flags, FLAG_CONTAINS_SESSION_ID); }
            private set { Extension.SetBit(ref m_flags, FLAG_CONTAINS_SESSION_ID, value); }
        }

        /**
         *  used to indicate if this message is for a record service only
         *  session.
         */
        public bool IsRecordService
        {
            get { return Extension.TestBit(m_flags, FLAG_RECORD_SERVICE); }
            set { Extension.SetBit(ref m_flags, FLAG_RECORD_SERVICE, value); }
        }

        /// <summary>
        /// Backed by the bit named FLAG_VIDEO_RECORDING (0x200).
        /// </summary>
        public bool IsVideoStreaming
        {
            get { return Extension.TestBit(m_flags, FLAG_VIDEO_RECORDING); }
            set { Extension.SetBit(ref m_flags, FLAG_VIDEO_RECORDING, value); }
        }

        /// <summary>
        /// Current layout only; the legacy layout carries its connection numbers in Connections
        /// instead.
        /// </summary>
        [MessageLog]
        public int DeviceConnection { get; set; }

        [MessageLog]
        public int ConsoleConnection { get; set; }

        /// <summary>
        /// Sent only when Stage is 0, on both layouts.
        /// </summary>
        [JsonConverter(typeof(SecretStringJsonConverter))]
        public string Token { get; set; }

        /// <summary>
        /// Concatenated pocket records, each made of a type byte, an int status when it is a
        /// response, and a blob.
        /// </summary>
        public byte[] ExtraData { get; set; }

        [MessageLog]
        public int ScreenWidth { get; set; }

        [MessageLog]
        public int ScreenHeight { get; set; }

        [MessageLog]
        public int ScreenRotation { get; set; }

        [MessageLog]
        public string DeviceModel { get; set; }

        /// <summary>
        /// Set only by deserialization and reset by Clear. It picks the layout for both reading and
        /// writing, so a message read as legacy is written back as legacy, while a new instance
        /// writes the current layout.
        /// </summary>
        [MessageLog]
        public bool IsLegacy { get; private set; }

        [JsonConverter(typeof(SecretStringJsonConverter))]
        public string MobiControlSessionId { get; set; }

        /// <summary>
        /// Get-only, so it is always the four-slot array created in the constructor.
        /// </summary>
        protected int[] Connections { get; }

        /// <summary>
        /// Resets stage, every flag bit, ExtraData and the layout choice; strings, screen values
        /// and Connections keep their values.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            Stage = 0;
            m_flags = 0;
            ExtraData = null;
            IsLegacy = false;
        }

        /// <summary>
        /// Builds one pocket record in its own buffer and appends it to ExtraData. A request record
        /// is the type byte followed by the blob; a response also has the 4-byte errCode between
        /// them.
        /// </summary>
        public void EmbedPocketMessage(int messageType, byte[] payload = null,
            bool isResponse = false, int errCode = (int)DataTypes.ErrorCode.NoError)
        {
            byte[] embededPocketMessage = null;

            using (var w = new DratavoStreamWriter())
            {
                // Only the low 8 bits of the type survive the cast, so a type of 257 is stored as
                // 1.
                w.Write((byte)messageType);
                // Requests carry no status field, so readers must pass the same isResponse value
                // to stay aligned.
                if (isResponse)
                {
                    w.Write(errCode);
                }

                w.WriteBlob(payload);
                // The writer's base stream is cast to MemoryStream, and its bytes are copied out
                // before the writer is disposed.
                embededPocketMessage = ((MemoryStream)w.BaseStream).ToArray();
            }

            // A null ExtraData and an empty one both mean no earlier records, and the new record
            // then replaces ExtraData.
            var currentExtraDataLength = ExtraData?.Length ?? 0;

            if (currentExtraDataLength == 0)
            {
                ExtraData = embededPocketMessage;
                return;
            }

            // Otherwise the bytes are copied into a larger array with the new record appended; for
            // example, 10 existing bytes plus a 7-byte record give 17 bytes, with the record at
            // offset 10.
            var temp = ExtraData;
            Array.Resize(ref temp, currentExtraDataLength + embededPocketMessage.Length);
            Array.Copy(embededPocketMessage, 0, temp, currentExtraDataLength, embededPocketMessage.Length);
            ExtraData = temp;
        }

        /// <summary>
        /// Takes the type, payload bytes, response flag and error code from a PocketMessage.
        /// </summary>
        public void EmbedPocketMessage(PocketMessage msg) =>
            EmbedPocketMessage(msg.MessageType, msg.Payload.ToArray(), msg.IsResponse, msg.ErrorCode);

        /// <summary>
        /// Walks the records from the start and returns the blob of the first record whose type
        /// byte matches. It returns null when ExtraData is null or empty, or when no record
        /// matches.
        /// </summary>
        public byte[] ExtractPocketMessage(int messageType, bool isResponse = false)
        {
            if (ExtraData?.Length > 0)
            {
                using (MemoryStream ms = new MemoryStream(ExtraData))
                using (DratavoStreamReader pocketReader = new DratavoStreamReader(ms))
                {
                    while (ms.Position < ms.Length)
                    {
                        var request = pocketReader.ReadByte();
                        // Every record is parsed with the same isResponse choice, so records of
                        // the other kind would be read out of step.
                        var status = isResponse ? pocketReader.ReadInt32() : (int)DataTypes.ErrorCode.NoError;
                        // When a response status is not NoError, no blob is read for that record,
                        // and a matching record of that kind returns null.
                        var blob = status == (int)DataTypes.ErrorCode.NoError ? pocketReader.ReadBlob() : null;

                        // A byte is compared with an int here, so a messageType above 255 never
                        // matches.
                        if (request == messageType)
                        {
                            return blob;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Serializes the InitRequest into its own buffer and embeds it as a type-1 request record.
        /// ContainsCommands must still be set for ExtraData to be sent.
        /// </summary>
        public void EmbedInitRequest(InitRequest msg)
        {
            byte[] req = null;
            using (var w = new DratavoStreamWriter())
            {
                msg.Serialize(w);
                req = ((MemoryStream)w.BaseStream).ToArray();
            }

            this.EmbedPocketMessage(POCKET_REQUEST_INIT, req, false /*request*/);
        }

        /// <summary>
        /// Returns null when no type-1 record exists or its blob is null or empty; otherwise it
        /// deserializes an InitRequest from the blob.
        /// </summary>
        public InitRequest ExtractInitRequest()
        {
            InitRequest ir = null;
            var initBytes = this.ExtractPocketMessage(POCKET_REQUEST_INIT, false);
            if (initBytes != null && initBytes.Length > 0)
            {
                using (MemoryStream ms = new MemoryStream(initBytes))
                using (DratavoStreamReader pocketReader = new DratavoStreamReader(ms))
                {
                    ir = new InitRequest();
                    ir.Deserialize(pocketReader);
                }
            }

            return ir;
        }

        /// <summary>
        /// Searches for type-1 records parsed as responses, then patches in screen and model values
        /// from this message where they were requested but are missing.
        /// </summary>
        public InitResponse ExtractInitResponse()
        {
            InitResponse ir = null;
            var initBytes = this.ExtractPocketMessage(POCKET_REQUEST_INIT, true /*response*/);
            if (initBytes != null && initBytes.Length > 0)
            {
                using (MemoryStream ms = new MemoryStream(initBytes))
                using (DratavoStreamReader pocketReader = new DratavoStreamReader(ms))
                {
                    ir = new InitResponse();
                    ir.Deserialize(pocketReader);

                    // attach screen/model info if it was requested and is not in this response message
                    if (RequestScreenInfo && ir.SysInfo?.Flags.HasFlag(PkkFlags.PkkScreenInfo) != true)
                    {
                        // A response without SysInfo gets an empty one so the local values can be
                        // attached.
                        if (ir.SysInfo == null)
                        {
                            ir.SysInfo = new AttachedSysInfo();
                        }

                        // Marks screen info as present and copies the width, height and rotation
                        // that this message carried.
                        ir.SysInfo.Flags |= PkkFlags.PkkScreenInfo;
                        ir.SysInfo.ScreenWidth = this.ScreenWidth;
                        ir.SysInfo.ScreenHeight = this.ScreenHeight;
                        ir.SysInfo.ScreenOrientation = ScreenRotation;
                    }

                    if (RequestModelInfo && ir.SysInfo?.Flags.HasFlag(PkkFlags.PkkModelInfo) != true)
                    {
                        if (ir.SysInfo == null)
                        {
                            ir.SysInfo = new AttachedSysInfo();
                        }

                        // Only the model string is copied; the PkkModelInfo flag is left as it
                        // was.
                        ir.SysInfo.DeviceModel = this.DeviceModel;
                    }
                }
            }

            return ir;
        }

        /// <summary>
        /// DeviceId leads both layouts, and IsLegacy picks the fields that follow.
        /// </summary>
        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.WriteDratavoString(DeviceId);
            if (IsLegacy)
            {
                writer.Write(Stage);
                writer.Write(SoftReset ? 1 : 0);
                // Always writes four ints.
                foreach (var conn in Connections)
                {
                    writer.Write(conn);
                }

                writer.Write(Timeout);
                // On both layouts, Token is present only in stage 0.
                if (Stage == 0)
                {
                    writer.WriteDratavoString(Token);
                }
            }
            else
            {
                // Recomputed before the flag word is written, so a null or empty session id clears
                // the bit.
                ContainsSessionId = !string.IsNullOrEmpty(MobiControlSessionId);

                writer.WriteDratavoString(UserName);
                writer.Write(Stage);
                writer.Write(DeviceConnection);
                writer.Write(ConsoleConnection);
                writer.Write(Timeout);
                writer.Write((uint)ConnectionType);
                // The flag word decides which optional blocks follow, and the blocks must keep
                // this order: token (stage 0), ExtraData, screen values, model, session id.
                writer.Write(m_flags);

                if (Stage == 0)
                {
                    writer.WriteDratavoString(Token);
                }

                if (ContainsCommands)
                {
                    writer.WriteBlob(ExtraData);
                }

                if (RequestScreenInfo)
                {
                    writer.Write(ScreenWidth);
                    writer.Write(ScreenHeight);
                    writer.Write(ScreenRotation);
                }

                if (RequestModelInfo)
                {
                    writer.WriteDratavoString(DeviceModel);
                }

                if (ContainsSessionId)
                {
                    writer.WriteDratavoString(MobiControlSessionId);
                }
            }
        }

        /// <summary>
        /// Reads DeviceId, decides the layout by probing the bytes after it, rewinds to just after
        /// DeviceId, and then parses the chosen layout.
        /// </summary>
        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            DeviceId = reader.ReadDratavoString();
            // Saved so the probing reads below can be undone.
            long currentPos = reader.BaseStream.Position;

            // Probing runs only for comm version 213 and only on a message not already marked
            // legacy; under other versions a new instance reads the current layout.
            if (!IsLegacy && (int)reader.CommVersion == 213)
            {
                // The current layout needs a UserName string plus six 4-byte fields (24 bytes)
                // after DeviceId, so a shorter remainder is taken as legacy.
                if ((reader.BaseStream.Length - reader.BaseStream.Position) < 24)
                {
                    IsLegacy = true;
                }
                //if we detect no ntlm data, this is a legacy message.
                else if (!CheckForNtlmInfo(reader))
                {
                    IsLegacy = true;
                }
                else
                {
                    // Under the current layout this int is Stage, and the 20 skipped bytes are the
                    // five ints after it. A value outside -2 to 6 marks the payload as legacy. A
                    // value of 0 means a Token string should follow, which is tested with the same
                    // string check.
                    int length = reader.ReadInt32();
                    //now move pointer past the next 20 bytes.
                    reader.BaseStream.Position += 20;

                    //if we have an unreasonable length then this is a legacy message.
                    if ((length < -2) || (length > 6))
                    {
                        IsLegacy = true;
                    }
                    //if length is zero, expecting NTLM info to follow, so let's check for it again.
                    else if (length == 0)
                    {
                        //if we find the NTLM, this is a modern comm msg, else treat as legacy.
                        IsLegacy = !CheckForNtlmInfo(reader);
                    }
                }
            }

            //reset position to where we started.
            reader.BaseStream.Position = currentPos;

            if (IsLegacy)
            {
                // Legacy layout: Stage, a force flag int, four connection ints, then an optional
                // Timeout and, in stage 0, Token.
                Stage = reader.ReadInt32();
                int forceRC = reader.ReadInt32();
                ForceRemoteControl = forceRC != 0;
                for (int i = 0; i < 4; i++)
                {
                    Connections[i] = reader.ReadInt32();
                }

                // Timeout and Token are read only if at least 4 bytes remain, so a legacy payload
                // ending after the connections leaves Timeout unchanged.
                if ((reader.BaseStream.Length - reader.BaseStream.Position) >= 4)
                {
                    Timeout = reader.ReadInt32();
                    if (Stage == 0)
                    {
                        Token = reader.ReadDratavoString();
                    }
                }
            }
            else
            {
                UserName = reader.ReadDratavoString();
                Stage = reader.ReadInt32();
                DeviceConnection = reader.ReadInt32();
                ConsoleConnection = reader.ReadInt32();
                Timeout = reader.ReadInt32();
                ConnectionType = (DataConnectionType)reader.ReadUInt32();
                // The flags must be read before the optional blocks, because they decide which
                // blocks are present.
                m_flags = reader.ReadUInt32();

                if (Stage == 0)
                {
                    Token = reader.ReadDratavoString();
                }

                if (ContainsCommands)
                {
                    ExtraData = reader.ReadBlob();
                }

                if (RequestScreenInfo)
                {
                    ScreenWidth = reader.ReadInt32();
                    ScreenHeight = reader.ReadInt32();
                    ScreenRotation = reader.ReadInt32();
                }

                if (RequestModelInfo)
                {
                    DeviceModel = reader.ReadDratavoString();
                }

                // Older messages may not carry the session id,
                // so if it is missing we safely skip this portion of the message.
                if (ContainsSessionId && reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    MobiControlSessionId = reader.ReadDratavoString();
                }
            }
        }

        /// <summary>
        /// Check remaining data in the stream to see if this looks like NTLM identity. If we find it, we're assuming
        /// the message is a modern one.
        /// </summary>
        private static bool CheckForNtlmInfo(DratavoStreamReader reader)
        {
            // Consumes the bytes it inspects; DeserializePayload restores the position afterwards.
            var stream = reader.BaseStream;
            bool foundNtlm = false;

            //>4 because the smallest UTF is 2 x 2bytes for a nul terminated string + 4 bytes for the length.
            if ((stream.Length - stream.Position) > 4)
            {
                // The int is a byte count, which must be even, at least 2, and fit in the rest of
                // the stream.
                var strLength = reader.ReadInt32();
                if (strLength >= 2 && (strLength % 2) == 0 &&
                    (stream.Length - stream.Position) >= strLength)
                {
                    // The count is halved, treating each character as two bytes.
                    var nLength = strLength / 2;
                    var ntlmStr = reader.ReadChars(nLength);
                    var index = Array.FindIndex(ntlmStr, c => c == '\0');
                    // True only when the first nul is the last character; for example, a count of
                    // 8 gives 4 characters and requires the nul at index 3 with none before it.
                    foundNtlm = (nLength - 1) == index;
                }
            }

            return foundNtlm;
        }
    }
}
