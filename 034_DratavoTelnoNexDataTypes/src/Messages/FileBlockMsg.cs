/*
 * Carries one block of file content, or an I/O error code in an error response, together with a
 * packed Result word. Result holds a 16-bit command in its low half and FileBlockFlags in its high
 * half, and Command, Flags and the three bool properties all read and rewrite that one field. The
 * content-library flag changes the wire layout: the file name is left out and FileId, FileVersion
 * and TotalBlocks are appended. The message owns its MemoryStream, which Clear empties and Dispose
 * releases.
 */
using System;
using System.IO;
using System.Text.Json.Serialization;
using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.JsonConverters;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    public class FileBlockMsg : Message, IDisposable
    {
        /// <summary>
        /// Example: Command 3 with IsPackageFile set gives Result 0x00010003, and Command then
        /// reads back 3 while Flags reads back IsPackageFileFlag.
        /// </summary>
        private const uint CommandMask = 0x0000FFFF;
        private const uint FlagsMask = 0xFFFF0000;

        public enum FileBlockFlags : uint
        {
            IsPackageFileFlag = 0x00000001, // file is using a package file as its content source (it is under content package)
            UseTempFileFlag = 0x00000002, // file is using a temporary file as its content source (contains non empty tempSrcFile field; file could be either regular file or package file)
            IsContentLibraryFlags = 0x00000004 // file is part of content library (fileName not included and a mapping id is supplied)
        }

        public FileBlockMsg()
            : base((int)MessageType.FileBlock)
        {
            SignMessage = true;
            FileData = new MemoryStream();
        }

        [MessageLog]
        public uint Result { get; set; }

        [MessageLog]
        public string FileName { get; set; }

        [MessageLog]
        public int FileOffset { get; set; }

        [MessageLog]
        public int IoError { get; set; }

        [MessageLog]
        [JsonConverter(typeof(StreamAsLengthJsonConverter))]
        public MemoryStream FileData { get; private set; }

        [MessageLog]
        public int Command
        {
            get => (int)(Result & CommandMask);
            // Masking the value to 16 bits keeps a command above 0xFFFF from spilling into the
            // flag half.
            set => Result = (Result & FlagsMask) | (uint)(value & CommandMask);
        }

        [MessageLog]
        public FileBlockFlags Flags
        {
            get => (FileBlockFlags)(Result >> 16);
            // The shift drops any flag bits above bit 15 of the enum value, because only 16 bits
            // fit above the command.
            set => Result = (Result & CommandMask) | ((uint)value << 16);
        }

        public bool IsPackageFile
        {
            get => (Flags & FileBlockFlags.IsPackageFileFlag) != 0;

            set
            {
                if (value)
                {
                    Flags |= FileBlockFlags.IsPackageFileFlag;
                }
                else
                {
                    Flags &= ~FileBlockFlags.IsPackageFileFlag;
                }
            }
        }

        public bool UseTempFile
        {
            get => (Flags & FileBlockFlags.UseTempFileFlag) != 0;

            set
            {
                if (value)
                {
                    Flags |= FileBlockFlags.UseTempFileFlag;
                }
                else
                {
                    Flags &= ~FileBlockFlags.UseTempFileFlag;
                }
            }
        }

        public bool IsContentLibrary
        {
            get => (Flags & FileBlockFlags.IsContentLibraryFlags) != 0;
            set
            {
                if (value)
                {
                    Flags |= FileBlockFlags.IsContentLibraryFlags;
                }
                else
                {
                    Flags &= ~FileBlockFlags.IsContentLibraryFlags;
                }
            }
        }

        [MessageLog]
        public uint FileId { get; set; }

        public uint FileVersion { get; set; }

        public uint TotalBlocks { get; set; }

        public override void Clear()
        {
            base.Clear();

            Result = 0;
            FileName = null;
            FileOffset = 0;
            IoError = 0;
            // SetLength(0) empties the data but keeps the same stream usable for the next block.
            FileData.SetLength(0);
            FileId = 0;
            FileVersion = 0;
            TotalBlocks = 0;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.Write(Result);
            // FileName is present only for regular files. Content-library blocks identify the file
            // by FileId, which is appended at the end.
            if (!IsContentLibrary)
            {
                writer.WriteDratavoString(FileName);
            }
            writer.Write(FileOffset);
            // The test uses the whole Result, flags included, so a response whose command is 200
            // still takes the IoError branch when any flag is set. Requests always carry the blob.
            if (IsResponse && Result != 0 && Result != 200)
            {
                writer.Write(IoError);
            }
            else
            {
                // GetBuffer returns the backing array, which can be longer than the data, so
                // passing Length limits the write to the bytes actually stored.
                writer.WriteBlob(FileData.GetBuffer(), 0, (int)FileData.Length);
            }
            if (IsContentLibrary)
            {
                writer.Write(FileId);
                writer.Write(FileVersion);
                writer.Write(TotalBlocks);
            }
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            // Result is read first because both IsContentLibrary and the error test below depend
            // on it.
            Result = reader.ReadUInt32();
            if (!IsContentLibrary)
            {
                FileName = reader.ReadDratavoString();
            }
            FileOffset = reader.ReadInt32();
            // A response carries IoError only when Result is neither 0 nor 200. Otherwise it
            // carries a data blob, so the read condition matches the write side.
            if (IsResponse && Result != 0 && Result != 200)
            {
                IoError = reader.ReadInt32();
            }
            else
            {
                byte[] data = reader.ReadBlob();
                // When ReadBlob gives null, nothing is appended and FileData keeps its current
                // content.
                if (data != null)
                {
                    FileData.Write(data, 0, data.Length);
                }
            }
            // Writing left the position at the end, so rewinding lets consumers read the received
            // block from its start.
            FileData.Position = 0;

            if (IsContentLibrary)
            {
                FileId = reader.ReadUInt32();
                FileVersion = reader.ReadUInt32();
                TotalBlocks = reader.ReadUInt32();
            }
        }

        /// <summary>
        /// Releases FileData when called through Dispose(). Derived classes can override this to
        /// release their own resources as well.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                FileData.Dispose();
            }
        }
    }
}
