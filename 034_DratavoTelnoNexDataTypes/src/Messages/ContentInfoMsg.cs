/*
 * Describes a list of files, each as an id, a version number and a MetaData block, together with a
 * result code and a Last/Continue flag. SerializePayload writes the result and the flag as UInt32
 * values and then the list. Each ContentItemInfo writes its ids and delegates to
 * MetaData.Serialize. DeserializePayload mirrors this order exactly and replaces Files with a
 * fresh list. MetaData packs seven boolean properties into one private UserFlags word, and Clear
 * methods at each level reset fields so instances can be reused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    public class ContentInfoMsg : Message
    {
        /// <summary>
        /// All bits set; MetaData starts with this value and its Clear restores it.
        /// </summary>
        public const uint INVALID_FILE_ATTRIBUTES = 0xffffffff;

        public enum ContentInfoMsgType
        {
            Last,
            Continue
        }

        /// <summary>
        /// Single-bit masks over MetaData.UserFlags, one for each boolean property; for example,
        /// RestrictShare and OnDemand both set give 0x0005. These bits travel on the wire inside
        /// UserFlags, so their values must not change.
        /// </summary>
        private const uint RESTRICTSHARE = 0x0001;
        private const uint RESTRICTCOPY = 0x0002;
        private const uint ONDEMAND = 0x0004;
        private const uint ISLASTVERSION = 0x0008;
        private const uint PUSHIFNOTONDEVICE = 0x0010;
        private const uint ISARCHIVEVERSION = 0x0020;
        private const uint ISEXPIRED = 0x0040;

        [MessageLog]
        public ErrorCode Result { get; set; }

        [MessageLog]
        public List<ContentItemInfo> Files { get; private set; }

        [MessageLog]
        public ContentInfoMsgType ContentInfoType { get; set; }

        /// <summary>
        /// Meta data of the file.
        /// </summary>
        /// <remarks>
        /// As this is a new field to ContentInfoMsg, new clients will get the meta data while old clients will not.
        /// </remarks>
        public class MetaData
        {
            public enum FileStatus
            {
                NotDownloaded,
                QueuedAvailable,
                QueuedNotAvailable,
                Downloading,
                PartiallyDownloaded,
                Downloaded,
                Opened,
                ReadAcknowledged
            }

            /// <summary>
            /// Sent first in the metadata block, as a UInt32.
            /// </summary>
            public uint FileAttributes;
            public DateTime CreationTime;
            public DateTime LastAccessTime;
            public DateTime LastWriteTime;
            public Int64 FileSize;
            public string FilePath;
            public string SourceFile;
            public string FriendlyName;
            public string Description;
            public string VersionNo;
            public DateTime NotUntil;
            public DateTime BestBefore;
            public string UserNotes;
            public List<string> Categories { get; private set; }
            /// <summary>
            /// Holds the bit flags defined above, is reachable only through the boolean properties,
            /// and is serialized as a raw UInt32.
            /// </summary>
            private uint UserFlags;

            public DataConnectionType ConnType;

            public FileStatus Status;

            public bool RestrictShare
            {
                get => UserFlags.TestBit(RESTRICTSHARE);
                set => Extension.SetBit(ref UserFlags, RESTRICTSHARE, value);
            }

            public bool RestrictCopy
            {
                get => UserFlags.TestBit(RESTRICTCOPY);
                set => Extension.SetBit(ref UserFlags, RESTRICTCOPY, value);
            }

            public bool OnDemand
            {
                get => UserFlags.TestBit(ONDEMAND);
                set => Extension.SetBit(ref UserFlags, ONDEMAND, value);
            }

            public bool IsLastVersion
            {
                get => UserFlags.TestBit(ISLASTVERSION);
                set => Extension.SetBit(ref UserFlags, ISLASTVERSION, value);
            }

            public bool PushIfNotOnDevice
            {
                get => UserFlags.TestBit(PUSHIFNOTONDEVICE);
                set => Extension.SetBit(ref UserFlags, PUSHIFNOTONDEVICE, value);
            }

            public bool IsArchiveVersion
            {
                get => UserFlags.TestBit(ISARCHIVEVERSION);
                set => Extension.SetBit(ref UserFlags, ISARCHIVEVERSION, value);
            }

            public bool IsExpired
            {
                get => UserFlags.TestBit(ISEXPIRED);
                set => Extension.SetBit(ref UserFlags, ISEXPIRED, value);
            }

            /// <summary>
            /// Deletable is read from the same bit as OnDemand and has no setter of its own.
            /// </summary>
            public bool IsDeletable
            {
                get { return OnDemand; }
            }

            /// <summary>
            /// True only when the push bit is set and the on-demand bit is clear: flags 0x0010 give
            /// true, and flags 0x0014 give false.
            /// </summary>
            public bool IsPushed
            {
                get { return PushIfNotOnDevice && !OnDemand; }
            }

            /// <summary>
            /// These four properties ask the ConnType extension methods; ConnType is sent as the
            /// last field of the metadata.
            /// </summary>
            public bool IsAvailableOverEthernet => ConnType.IsEthernet();

            public bool IsAvailableOverWifi =>  ConnType.IsWifi();

            public bool IsAvailableOverCellular => ConnType.IsCellular();

            public bool IsAvailableOverRoaming => ConnType.IsRoaming();

            public MetaData()
            {
                Categories = new List<string>();
                FileAttributes = INVALID_FILE_ATTRIBUTES;
                Status = FileStatus.NotDownloaded;
                ConnType = DataConnectionType.CONNMGR_TYPE_UNKNOWN;
            }

            /// <summary>
            /// Resets every serialized field; strings become empty rather than null, times become
            /// DateTime.MinValue, and all flag bits are cleared.
            /// </summary>
            public void Clear()
            {
                FileAttributes = INVALID_FILE_ATTRIBUTES;
                CreationTime = DateTime.MinValue;
                LastAccessTime = DateTime.MinValue;
                LastWriteTime = DateTime.MinValue;
                FileSize = 0;
                FilePath = string.Empty;
                SourceFile = string.Empty;
                FriendlyName = string.Empty;
                Description = string.Empty;
                VersionNo = string.Empty;
                NotUntil = DateTime.MinValue;
                BestBefore = DateTime.MinValue;
                UserNotes = string.Empty;
                UserFlags = 0;
                Categories.Clear();
                ConnType = DataConnectionType.CONNMGR_TYPE_UNKNOWN;
                Status = FileStatus.NotDownloaded;
            }

            /// <summary>
            /// The field order here is the wire format and must match Deserialize exactly.
            /// LastWriteTime precedes CreationTime, and LastAccessTime is not written at all. The
            /// 64-bit values go through the legacy writers, and DateTime values are first converted
            /// to Int64.
            /// </summary>
            public void Serialize(DratavoStreamWriter writer)
            {
                writer.Write(FileAttributes);
                writer.WriteLegacy(FileSize);
                writer.WriteLegacy(LastWriteTime.ToInt64());
                writer.WriteLegacy(CreationTime.ToInt64());
                writer.WriteDratavoString(FilePath);
                writer.WriteDratavoString(SourceFile);
                writer.WriteDratavoString(FriendlyName);
                writer.WriteDratavoString(Description);
                writer.WriteDratavoString(VersionNo);
                writer.WriteLegacy(NotUntil.ToInt64());
                writer.WriteLegacy(BestBefore.ToInt64());
                writer.Write(UserFlags);
                // UserNotes is written after UserFlags.
                writer.WriteDratavoString(UserNotes);
                // Status and ConnType are sent as UInt32 enum values.
                writer.Write((uint)Status);
                // Categories is written as a list, with each entry written as a string by the
                // callback.
                writer.Write(Categories, (w, i) => { w.WriteDratavoString(i); });
                writer.Write((uint)ConnType);
            }

            /// <summary>
            /// Reads in the same order as Serialize; LastAccessTime, which Serialize skips, is left
            /// untouched.
            /// </summary>
            public void Deserialize(DratavoStreamReader reader)
            {
                FileAttributes = reader.ReadUInt32();
                FileSize = reader.ReadInt64Legacy();

                var time = reader.ReadInt64Legacy();
                LastWriteTime = time.ToDateTime();

                time = reader.ReadInt64Legacy();
                CreationTime = time.ToDateTime();

                FilePath = reader.ReadDratavoString();
                SourceFile = reader.ReadDratavoString();
                FriendlyName = reader.ReadDratavoString();
                Description = reader.ReadDratavoString();
                VersionNo = reader.ReadDratavoString();

                time = reader.ReadInt64Legacy();
                NotUntil = time.ToDateTime();

                time = reader.ReadInt64Legacy();
                BestBefore = time.ToDateTime();

                // UserFlags comes back as the whole raw word, so any bits a peer sets are kept,
                // and all seven properties read from it.
                UserFlags = reader.ReadUInt32();
                UserNotes = reader.ReadDratavoString();
                Status = (MetaData.FileStatus)reader.ReadUInt32();

                // Replaces Categories with the list built by ReadList instead of filling the
                // existing one.
                Categories = reader.ReadList(r => { return r.ReadDratavoString(); });
                ConnType = (DataConnectionType)reader.ReadUInt32();
            }
        }

        /// <summary>
        /// Describes the meta information of a file.
        /// </summary>
        /// <remarks>
        /// Description of a file.
        /// </remarks>
        public class ContentItemInfo : ICloneable
        {
            #region Public Fields

            /// <summary>
            /// FileStore and FileSizeOnAgent are not serialized; only FileId, VersionNo and
            /// MetaData go on the wire.
            /// </summary>
            public int FileId;
            public int VersionNo;
            public string FileStore;
            public Int64 FileSizeOnAgent;

            /// <summary>
            /// Read-only access to a MetaData created along with the item, so callers change the
            /// metadata in place.
            /// </summary>
            public MetaData MetaData => _metaData;

            #region ICloneable Members

            /// <summary>
            /// MemberwiseClone is shallow, so the clone shares the same MetaData instance as the
            /// original, and a metadata change on one shows on both.
            /// </summary>
            public object Clone()
            {
                return MemberwiseClone();
            }

            #endregion ICloneable Members

            #endregion Public Fields

            #region Public Methods

            public void Clear()
            {
                // Minus one marks the id and the version as unset.
                FileId = -1;
                VersionNo = -1;
                _metaData.Clear();
                FileStore = null;
                FileSizeOnAgent = 0;
            }

            #endregion Public Methods

            #region Methods

            /// <summary>
            /// The ids come before the metadata, and Deserialize reads them in the same order.
            /// </summary>
            public void Serialize(DratavoStreamWriter writer)
            {
                writer.Write(FileId);
                writer.Write(VersionNo);
                _metaData.Serialize(writer);
            }

            public void Deserialize(DratavoStreamReader reader)
            {
                FileId = reader.ReadInt32();
                VersionNo = reader.ReadInt32();
                _metaData.Deserialize(reader);
            }

            #endregion Methods

            #region Private Fields

            private readonly MetaData _metaData = new MetaData();
            #endregion
        }

        #region Constructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ContentInfoMsg() : base((int)MessageType.ContentInfo)
        {
            // A new message reports NoError, is flagged Last and has an empty file list.
            Result = DataTypes.ErrorCode.NoError;
            ContentInfoType = ContentInfoMsgType.Last;
            Files = new List<ContentItemInfo>();
        }
        #endregion

        #region Message overrides
        /// <summary>
        /// Clears all the fields for reuse of the message. This method is used for
        /// re-using a message instead of always allocating a new one.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            Result = DataTypes.ErrorCode.NoError;
            // Files keeps its list object but drops every item.
            Files.Clear();
            ContentInfoType = ContentInfoMsgType.Last;
        }

        /// <summary>
        /// Serializes the message specific fields
        /// </summary>
        /// <param name="writer">Writer to where the fields should be serialized.</param>
        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            // Both enums are widened to UInt32 on the wire.
            writer.Write((uint)Result);
            writer.Write((uint)ContentInfoType);

            writer.Write(Files, (w, i) => { i.Serialize(w); });
        }

        /// <summary>
        /// Deserializes the message specific fields.
        /// </summary>
        /// <param name="reader">Reader from where the fields should be deserialized.</param>
        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            Result = (ErrorCode)reader.ReadUInt32();
            ContentInfoType = (ContentInfoMsgType)reader.ReadUInt32();

            // Each element is read into a new ContentItemInfo, and Files is replaced by the
            // resulting list.
            Files = reader.ReadList(r =>
            {
                var item = new ContentItemInfo();
                item.Deserialize(r);
                return item;
            });
        }

        #endregion
    }
}
