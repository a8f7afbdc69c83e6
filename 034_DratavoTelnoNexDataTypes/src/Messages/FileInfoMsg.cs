/*
 * Queries or sets file and folder information. Request flags choose actions such as reading
 * attributes and size, reading free disk space, copying to a temp file or creating a folder, and
 * the same message carries results back. All flags live in one private 32-bit word that each bool
 * property reads and writes through a single mask constant, and that word goes on the wire
 * unchanged. Both sides handle the flag word before FileSize, because Is64BitFlag decides whether
 * the size takes four or eight bytes.
 */
using System.Net;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    public class FileInfoMsg : Message
    {
        private const uint GetFileInfoFlag = 0x00000001; // get attributes and size
        private const uint GetFreeDiskSpaceFlag = 0x00000002; // get free disk space, only valid for directories
        private const uint Is64BitFlag = 0x00000004; // fileSize is 64-bit
        private const uint MakeTempCopyFlag = 0x00000010; // Copy the file to a temp file, and then open that temp file for saving incoming file blocks
        private const uint CompareAndReceiveFlag = 0x00000020;
        private const uint SetFileInfoFlag = 0x00000100; // uses fileAttributes and lastWriteTime fields in the flow
        private const uint CreateFolderFlag = 0x00000200; // create a folder (non-recursive)
        private const uint PackageFileFlag = 0x00001000; // use package file
        private const uint FileModifiedFlag = 0x00002000; // The fileModified field is valid for Response messages
        private const uint IsTempFileFlag = 0x00004000; // Output is indeed a temp file, but THE NAME IS NOT RESERVED FOR SECURITY. Use only on the NPU/Agent!

        public FileInfoMsg() :
            base((int)MessageType.FileInfo)
        {
        }

        [MessageLog]
        public string FileName { get; set; }

        /// <summary>
        /// Serialized as one uint, so the bit values of the mask constants are part of the wire
        /// format.
        /// </summary>
        private uint _flags;

        public bool GetFileInfo
        {
            get => _flags.TestBit(GetFileInfoFlag);
            set => Extension.SetBit(ref _flags, GetFileInfoFlag, value);
        } 

        public bool GetFreeDiskSpace
        {
            get => _flags.TestBit(GetFreeDiskSpaceFlag);
            set => Extension.SetBit(ref _flags, GetFreeDiskSpaceFlag, value);
        }

        public bool IsFileLength64bit
        {
            get => _flags.TestBit(Is64BitFlag);
            set => Extension.SetBit(ref _flags, Is64BitFlag, value);
        }

        public bool MakeTempCopy
        {
            get => _flags.TestBit(MakeTempCopyFlag);
            set => Extension.SetBit(ref _flags, MakeTempCopyFlag, value);
        }

        public bool CompareAndReceive
        {
            get => _flags.TestBit(CompareAndReceiveFlag);
            set => Extension.SetBit(ref _flags, CompareAndReceiveFlag, value);
        }

        public bool SetFileInfo
        {
            get => _flags.TestBit(SetFileInfoFlag);
            set => Extension.SetBit(ref _flags, SetFileInfoFlag, value);
        }

        public bool CreateFolder
        {
            get => _flags.TestBit(CreateFolderFlag);
            set => Extension.SetBit(ref _flags, CreateFolderFlag, value);
        }

        public bool PackageFile
        {
            get => _flags.TestBit(PackageFileFlag);
            set => Extension.SetBit(ref _flags, PackageFileFlag, value);
        }

        public bool FileModified
        {
            get => _flags.TestBit(FileModifiedFlag);
            set => Extension.SetBit(ref _flags, FileModifiedFlag, value);
        }

        public bool IsTempFile
        {
            get => _flags.TestBit(IsTempFileFlag);
            set => Extension.SetBit(ref _flags, IsTempFileFlag, value);
        }

        public uint FileAttributes { get; set; }

        [MessageLog]
        public long FileSize { get; set; }

        public long LastWriteTime { get; set; }

        public long CreationTime { get; set; }

        [MessageLog]
        public ulong FreeDiskSpace { get; set; }

        public override void Clear()
        {
            base.Clear();

            FileName = null;
            // Resetting _flags to zero clears every bool flag property at once.
            _flags = 0;
            FileAttributes = 0;
            FileSize = 0;
            FreeDiskSpace = 0;
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.WriteDratavoString(FileName);
            writer.Write(_flags);
            writer.Write(FileAttributes);
            // Without the 64-bit flag, the size is cast to uint and keeps only its low 32 bits.
            // For example, 5,000,000,000 would go out as 705,032,704, so large files need
            // IsFileLength64bit set before serializing.
            if (IsFileLength64bit)
            {
                writer.WriteLegacy(FileSize);
            }
            else
            {
                writer.Write((uint)FileSize);
            }
            writer.WriteLegacy(LastWriteTime);
            writer.WriteLegacy(CreationTime);
            // On a little-endian host, HostToNetworkOrder reverses the byte order to big-endian.
            // The method takes a long, and the casts between long and ulong keep every bit of the
            // value.
            writer.Write((ulong)IPAddress.HostToNetworkOrder((long)FreeDiskSpace));
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            FileName = reader.ReadDratavoString();
            _flags = reader.ReadUInt32();
            FileAttributes = reader.ReadUInt32();
            if (IsFileLength64bit)
            {
                FileSize = reader.ReadInt64Legacy();
            }
            else
            {
                // ReadUInt32 widens to long without a sign, so a 32-bit size up to 4,294,967,295
                // reads back intact.
                FileSize = reader.ReadUInt32();
            }
            LastWriteTime = reader.ReadInt64Legacy();
            CreationTime = reader.ReadInt64Legacy();
            // Applying HostToNetworkOrder again swaps the bytes back, because the byte reversal is
            // its own inverse.
            FreeDiskSpace = (ulong)IPAddress.HostToNetworkOrder((long)reader.ReadUInt64());
        }
    }
}
