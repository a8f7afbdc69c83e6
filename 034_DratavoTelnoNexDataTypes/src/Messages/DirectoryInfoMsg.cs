/*
 * Carries a directory query and, in responses, the file entries found, plus free disk space.
 * Command selects the entry layout: the three commands ending in 2 make each entry a
 * WIN32_FIND_DATA2 with flags and a 64-bit size. Command is written and read before the list, so
 * the layout is known when entries are built. Entries carry only names unless IsResponse is true.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
	public class DirectoryInfoMsg : Message
	{
		public enum DirectoryInfoType
		{
			QueryDirectory,
			QueryDirectoryLast,
			QueryFiles,
			QueryDirectory2,
			QueryDirectoryLast2,
			QueryFiles2,
		}

		public class WIN32_FIND_DATA
		{
			public uint dwFileAttributes;
			public long ftCreationTime;
			public long ftLastWriteTime;
			public uint nFileSizeLow;
			public string cFileName;
		};

		public class WIN32_FIND_DATA2 : WIN32_FIND_DATA
		{
			public uint dwFlags;
			public long nFileSize;

			private const uint TEMPFILE_BIT = 1;
			public bool IsTempFile { get => Extension.TestBit(dwFlags, TEMPFILE_BIT); set => Extension.SetBit(ref dwFlags, TEMPFILE_BIT, value); }
		}

		[MessageLog]
		public DirectoryInfoType Command { get; set; }

		[MessageLog]
		public string Directory { get; set; }

		[MessageLog]
		public List<WIN32_FIND_DATA> Files { get; private set; }

		public UInt64 FreeDiskSpace { get; set; }

		/// <summary>
		/// Relies on the enum order: QueryDirectory2 is 3, so it and the two commands after it
		/// count as version 2.
		/// </summary>
		public bool IsVerion2 => Command >= DirectoryInfoType.QueryDirectory2;

		public DirectoryInfoMsg() : base((int)MessageType.DirectoryInfo) => Files = new List<WIN32_FIND_DATA>();

		public override void Clear()
		{
			base.Clear();
			Directory = null;
			Files.Clear();
			FreeDiskSpace = 0;
		}

		public WIN32_FIND_DATA AddFile(string fileName)
		{
			// The entry type follows the current Command, and the version 2 writer casts each
			// entry to WIN32_FIND_DATA2, so Command has to be set before files are added.
			var wfd = IsVerion2 ? new WIN32_FIND_DATA2() : new WIN32_FIND_DATA();
			wfd.cFileName = fileName;
			Files.Add(wfd);
			return wfd;
		}

		protected override void SerializePayload(DratavoStreamWriter writer)
		{
			writer.Write((int)Command);
			writer.WriteDratavoString(Directory);
			// The 64-bit value is byte-swapped to network order; reading applies the same call,
			// and because the swap is its own inverse it restores the value on any host.
			writer.Write((UInt64)IPAddress.HostToNetworkOrder((Int64)FreeDiskSpace));
			
			writer.Write(Files, (a, b) =>
			{
				a.WriteDratavoString(b.cFileName);
				if (IsResponse)
				{
				    if (IsVerion2)
				    {
				        var b2 = (WIN32_FIND_DATA2) b;
                        a.Write(b2.dwFlags);
                        a.Write(b2.dwFileAttributes);
				        // Version 2 writes the full 64-bit size but not nFileSizeLow; the reader
				        // rebuilds nFileSizeLow from the size.
				        a.WriteLegacy(b2.nFileSize);
				        a.WriteLegacy(b2.ftLastWriteTime);
				        a.WriteLegacy(b2.ftCreationTime);
				    }
				    else
				    {
				        a.Write(b.dwFileAttributes);
				        a.Write(b.nFileSizeLow);
				        a.WriteLegacy(b.ftLastWriteTime);
				        a.WriteLegacy(b.ftCreationTime);
				    }
				}
			});
		}

		protected override void DeserializePayload(DratavoStreamReader reader)
		{
			Command = (DirectoryInfoType)reader.ReadInt32();
			Directory = reader.ReadDratavoString();
			FreeDiskSpace = (UInt64)IPAddress.HostToNetworkOrder((Int64)reader.ReadUInt64());

			Files = reader.ReadList(a =>
			{
				var b = IsVerion2 ? new WIN32_FIND_DATA2() : new WIN32_FIND_DATA();
				b.cFileName = a.ReadDratavoString();
				if (IsResponse)
				{
				    if (IsVerion2)
				    {
				        var b2 = (WIN32_FIND_DATA2)b;
				        b2.dwFlags = a.ReadUInt32();
                        b2.dwFileAttributes = a.ReadUInt32();
				        b2.nFileSize = a.ReadInt64Legacy();
				        // Takes the low 32 bits of the full size, so an nFileSize of 0x100000005
				        // gives 5.
				        b2.nFileSizeLow = (UInt32)(b2.nFileSize & 0xFFFFFFFF);
				        b2.ftLastWriteTime = a.ReadInt64Legacy();
				        b2.ftCreationTime = a.ReadInt64Legacy();
				    }
				    else
				    {
				        b.dwFileAttributes = a.ReadUInt32();
				        b.nFileSizeLow = a.ReadUInt32();
				        b.ftLastWriteTime = a.ReadInt64Legacy();
				        b.ftCreationTime = a.ReadInt64Legacy();
				    }
				}
				return b;
			});
		}
	}
}
