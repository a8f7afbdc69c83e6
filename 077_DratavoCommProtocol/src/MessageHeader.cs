/*
 * Holds the common header of protocol messages: bit flags plus priority, sequence id, error code,
 * session id and a properties string. Static probes peek at a stream to learn a message's length,
 * protocol version and type without consuming it. The flag-backed properties read and write
 * InternalMessageFlags through EnableFlags, and their setters keep the request, response and
 * notify states consistent with each other. Dump and EscapedDump walk the runtime type chain,
 * serializing each level through MessageLogSerializer, and ToString and ToCommTracerString pass
 * the result through FixPercentMark.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Serialization;

namespace Dratavo.Comm.Protocol
{
    public class MessageHeader
    {
        #region Header Flags

        /// <summary>
        /// Bit values combine in one uint; SupportComm2 sits in the top bit, apart from the low
        /// bits used by the others.
        /// </summary>
        protected enum MessageFlags : uint
        {
            None = 0x00,
            IsResponse = 0x01,
            IsNotify = 0x02,
            IsCompressed = 0x10,
            IsEncrypted = 0x20,
            [System.Obsolete]
            IsGzipCompressed = 0x40,
            //Comm 1.0 messages that have extra bytes, e.g SMF1
            HasPriority = 0x4,
            HasSequentialId = 0x8,
            HasErrorCode = 0x80,
            ServiceCall = 0x100,
            HasSignature = 0x200,
            HasProperties = 0x400,
            SupportComm2 = 0x80000000   // leave room for other flags
        }

        #endregion Header Flags

        #region MessagePriority

        public enum MessagePriority
        {
            High = 0,
            Medium = 1,
            Intermediate = 2
        }

        #endregion MessagePriority

        /// <summary>
        /// Smallest number of unread bytes the static probes need before reading: four for the
        /// length prefix and one more for the version or legacy type byte.
        /// </summary>
        internal const int MinimalLength = 5;

        /// <summary>
        /// New and cleared headers start with only IsCompressed set (0x10).
        /// </summary>
        protected const MessageFlags DefaultMessageFlags = MessageFlags.IsCompressed;

        #region Properties

        [MessageLog]
        public MessagePriority Priority { get; set; } = MessagePriority.Medium;

        [MessageLog(Name = "Flags")]
        protected MessageFlags InternalMessageFlags { get; set; } = DefaultMessageFlags;

        /// <summary>
        /// Type is fixed here, and Clear leaves it unchanged.
        /// </summary>
        protected MessageHeader(int type)
        {
            Type = type;
        }

        [MessageLog]
        public int Type { get; }

        [MessageLog]
        public uint SequentialId { get; set; }

        [MessageLog]
        public uint ErrorCode { get; set; }

        [JsonIgnore]
        public uint SessionId { get; set; }

        [MessageLog]
        public string Properties { get; set; }

        [JsonIgnore]
        public bool HasProperties => Properties != null;

        [MessageLog]
        public bool IsResponse
        {
            get
            {
                return (InternalMessageFlags & MessageFlags.IsResponse) != 0;
            }
            set
            {
                // Clearing IsNotify first keeps response and notify exclusive: from the default
                // 0x10, setting true yields 0x11, and from a notify header 0x12 it also yields
                // 0x11.
                EnableFlags(MessageFlags.IsNotify, false);
                EnableFlags(MessageFlags.IsResponse, value);
            }
        }

        public bool IsNotify
        {
            get
            {
                return (InternalMessageFlags & MessageFlags.IsNotify) != 0;
            }
            set
            {
                // Setting notify drops the response bit, so the header is never both; setting true
                // on 0x11 gives 0x12.
                EnableFlags(MessageFlags.IsNotify, value);
                EnableFlags(MessageFlags.IsResponse, false);
            }
        }

        [MessageLog]
        public bool IsRequest
        {
            get
            {
                // Only the notify bit decides this, so a response, which has IsNotify cleared,
                // also reads as a request.
                return !IsNotify;
            }
            set
            {
                // Setting true clears both the notify and response bits; setting false marks the
                // header as a notify and clears response.
                EnableFlags(MessageFlags.IsNotify, !value);
                EnableFlags(MessageFlags.IsResponse, false);
            }
        }

        [JsonIgnore]
        public bool IsServiceCall
        {
            get
            {
                return (InternalMessageFlags & MessageFlags.ServiceCall) != 0;
            }
            set
            {
                EnableFlags(MessageFlags.ServiceCall, value);
            }
        }

        public bool IsCompressed => (InternalMessageFlags & MessageFlags.IsCompressed) != 0;

        [JsonIgnore]
        public bool IsEncrypted => (InternalMessageFlags & MessageFlags.IsEncrypted) != 0;

        [System.Obsolete("GZIP is no more in use")]
        [JsonIgnore]
        public bool IsGzipCompressed => (InternalMessageFlags & MessageFlags.IsGzipCompressed) != 0;

        [JsonIgnore]
        public bool SupportComm2 => (InternalMessageFlags & MessageFlags.SupportComm2) != 0;

        [JsonIgnore]
        public bool HasPriority => (InternalMessageFlags & MessageFlags.HasPriority) != 0;

        [JsonIgnore]
        public bool HasSequentialId => (InternalMessageFlags & MessageFlags.HasSequentialId) != 0;

        [JsonIgnore]
        public bool HasErrorCode => (InternalMessageFlags & MessageFlags.HasErrorCode) != 0;
        public bool HasSignature => (InternalMessageFlags & MessageFlags.HasSignature) != 0;

        [JsonIgnore]
        public bool SignMessage
        {
            // Signing is the HasSignature bit under another name, so both properties always agree.
            get => HasSignature;
            set
            {
                EnableFlags(MessageFlags.HasSignature, value);
            }
        }

        #endregion Properties

        #region Serialize/Deserialize

        #region Static

        [System.Obsolete]
        public static bool IsMessage(Stream stream)
        {
            // The byte checked sits just past the four-byte length prefix.
            const int offset = sizeof(int); // length

            if ((stream.Length - stream.Position) < MinimalLength)
                return false;

            long position = stream.Position;

            stream.Position += offset;

            int legacyMessageType = stream.ReadByte();

            // Position is restored so callers can read the message from its start afterwards.
            stream.Position = position;

            // Only these two byte values in that slot count as a message; anything else, including
            // -1 at end of stream, yields false.
            return legacyMessageType == 213 || legacyMessageType == 208;
        }

        [System.Obsolete]
        public static bool GetMessageInfo(Stream stream, out int length, out int type)
        {
            // Delegates to the four-argument overload and discards the version.
            CommVersion commVersion;

            return GetMessageInfo(stream, out length, out commVersion, out type);
        }

        public static bool GetMessageInfo(Stream stream, out int length, out CommVersion commVersion, out int type)
        {
            // Outputs are preset so a false return leaves length 0, version Undefined and type -1.
            length = 0;
            commVersion = CommVersion.Undefined;
            type = -1;

            if ((stream.Length - stream.Position) < MinimalLength)
            {
                return false;
            }

            long position = stream.Position;

            length = stream.ReadInt32();

            // A length that does not exceed the five-byte minimum is treated as corrupt and throws
            // rather than returning false.
            if (length <= MinimalLength)
            {
                throw new InvalidDataException($"Invalid message length {length}");
            }

            commVersion = (CommVersion)stream.ReadByte();

            // Type is read only when bytes remain after the version byte; Comm1 stores it as one
            // byte, other versions as a 7-bit encoded int.
            if (stream.Length > stream.Position)
            {
                try
                {
                    // If the encoded int runs past the end, EndOfStreamException is swallowed and
                    // type stays -1, while the method can still return true.
                    type = commVersion == CommVersion.Comm1 ?
                                                                stream.ReadByte() :
                                                                stream.Read7BitEncodedInt();
                }
                catch (EndOfStreamException)
                { }
            }

            // Restoring the position makes the call a peek on every path that does not throw.
            stream.Position = position;

            // info is not enough to create a message
            return (commVersion == CommVersion.Comm1 || commVersion == CommVersion.Comm2);
        }

        #endregion Static

        [ExcludeFromCodeCoverage]
        [System.Obsolete("All versions of agents are supposed to use ZLIB instead of GZIP")]
        public void InitFromHeader(MessageHeader header)
        {
            // Resets all flags to the default before copying only the gzip bit from the other
            // header, so its direction and other bits are not carried over.
            InternalMessageFlags = DefaultMessageFlags;
            EnableFlags(MessageFlags.IsGzipCompressed, header.IsGzipCompressed);
        }
        /// <summary>
        /// Restores the same defaults as the property initializers so an instance can be reused;
        /// being virtual, derived headers can override it.
        /// </summary>
        public virtual void Clear()
        {
            SequentialId = 0;
            Priority = MessagePriority.Medium;
            InternalMessageFlags = DefaultMessageFlags;
            ErrorCode = 0;
            SessionId = 0;
            Properties = null;
        }

        #endregion Serialize/Deserialize

        #region Utility

        protected void EnableFlags(MessageFlags flags, bool enable)
        {
            if (enable)
            {
                // Example: with 0x10, enabling IsResponse gives 0x11; disabling it ANDs with the
                // complement and returns 0x10, leaving other bits untouched.
                InternalMessageFlags |= flags;
            }
            else
            {
                InternalMessageFlags &= ~flags;
            }
        }

        //Utility function to show the header.
        public override string ToString()
        {
            return FixPercentMark(Dump());
        }

        /// <summary>
        /// Dump message to a CommTracer and clientlog friendly format.
        /// </summary>
        public string ToCommTracerString()
        {
            return FixPercentMark(EscapedDump());
        }

        public string Dump()
        {
            // Builds "Name":json pairs for the runtime type and each base type up to object, most
            // derived first, separated by commas.
            string s = string.Empty;
            var curType = GetType();
            while (curType != null && curType != typeof(object))
            {
                if (s.Length > 0)
                    s += ",";
                s = s + "\"" + curType.Name + "\":";
                s += MessageLogSerializer.SerializeAs(this, curType);
                curType = curType.BaseType;
                // When detail logging is off, the walk stops before reaching MessageHeader, so
                // only derived levels appear; if the runtime type is MessageHeader itself, its
                // level is still written.
                if (!MessageProtocolHandler.LogMessageDetails && curType == typeof(MessageHeader))
                    break;
            }
            return s;
        }

        public string EscapedDump()
        {
            string s = string.Empty;
            var curType = GetType();
            while (curType != null && curType != typeof(object))
            {
                if (s.Length > 0)
                    s += ",{";
                s = s + "\"" + curType.Name + "\":";
                s += MessageLogSerializer.SerializeAs(this, curType);
                curType = curType.BaseType;
                if (!MessageProtocolHandler.LogMessageDetails && curType == typeof(MessageHeader))
                    break;
            }
            // Same walk as Dump, then the whole text is escaped for the tracer format.
            return EscapeString(s);
        }

        #region private utility functions

        private static string FixPercentMark(string value)
        {
            // Every percent sign becomes a pipe in both string outputs.
            value = value.Replace('%', '|');
            return value;
        }

        private string EscapeString(string src)
        {
            // Capacity is only a starting size; escapes grow the builder as needed.
            var literal = new StringBuilder(src.Length + 2);
            foreach (var c in src)
            {
                switch (c)
                {
                    // Among printable characters only the single quote and backslash get a
                    // backslash; a double quote passes through unchanged.
                    case '\'': literal.Append(@"\'"); break;
                    case '\\': literal.Append(@"\\"); break;
                    case '\0': literal.Append(@"\0"); break;
                    case '\a': literal.Append(@"\a"); break;
                    case '\b': literal.Append(@"\b"); break;
                    case '\f': literal.Append(@"\f"); break;
                    case '\n': literal.Append(@"\n"); break;
                    case '\r': literal.Append(@"\r"); break;
                    case '\t': literal.Append(@"\t"); break;
                    case '\v': literal.Append(@"\v"); break;
                    default:
                        // ASCII printable character
                        if (c >= 0x20 && c <= 0x7e)
                        {
                            literal.Append(c);
                            // As UTF16 escaped character
                        }
                        else
                        {
                            literal.Append(@"\u");

                            literal.Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        break;
                }
            }
            return literal.ToString();
        }

        #endregion private utility functions

        #endregion Utility
    }
}
