using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Connect.Common.Extensions;

public static class ZipArchiveExtensions
{
	/// <summary>
	/// Entries are extracted one by one instead of through the framework helper, so existing files
	/// are either kept or replaced per the overwrite flag rather than failing. With
	/// removePrefixFromEntryNames the prefix folder is not recreated in the destination.
	/// </summary>
	public static void ExtractToDirectoryWithExistingFiles(this ZipArchive archive, string destinationDirectoryName, bool removePrefixFromEntryNames, string? prefix = null, bool overwrite = true)
	{
		var fullDestDirPath = Directory.CreateDirectory(destinationDirectoryName).FullName;

		foreach (var file in archive.Entries)
		{
			// The prefix is compared against the entry's full path, ignoring case, so it selects a
			// folder inside the archive.
			if (prefix is null || file.FullName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
				file.Copy(fullDestDirPath, overwrite, removePrefixFromEntryNames && prefix is not null ? prefix.Length : 0);
		}
	}

	private static void Copy(this ZipArchiveEntry file, string destinationDirectoryFullPath, bool overwrite, int skippedNameLength = 0)
	{
		// GetFullPath resolves any ".." segments in the entry name before the containment check
		// below.
		var destinationPath = Path.GetFullPath(Path.Combine(destinationDirectoryFullPath, file.FullName.Substring(skippedNameLength)));

		if (CheckIsEntryDirectory(file))
			return;

		// The trailing separator is required so that a sibling such as "C:\out2" does not pass a
		// prefix check against "C:\out".
		var destinationDirectoryPrefix = Path.EndsInDirectorySeparator(destinationDirectoryFullPath)
			? destinationDirectoryFullPath
			: destinationDirectoryFullPath + Path.DirectorySeparatorChar;

		if (!destinationPath.StartsWith(destinationDirectoryPrefix, StringComparison.OrdinalIgnoreCase))
			throw new IOException("Trying to extract file outside of destination directory");

		var destDir = Path.GetDirectoryName(destinationPath);
		if (!Directory.Exists(destDir))
			Directory.CreateDirectory(destDir!);

		// When overwrite is false an existing file is left untouched instead of throwing.
		if (!File.Exists(destinationPath) || overwrite)
			file.ExtractToFile(destinationPath, overwrite: true);
	}

	public static async Task<string?> ReadZipEntryAsStringAsync(this ZipArchive zipArchive, string entryName)
	{
		// Matches only the file name, case-sensitively, ignoring folders; with duplicate names in
		// different folders the first entry wins.
		var zipEntryFile = zipArchive.Entries.FirstOrDefault(e => string.Equals(e.Name, entryName));

		if (zipEntryFile == null)
			return null;

		using var fileInZipForReading = zipEntryFile.Open();
		using var streamReaderForCompat = new StreamReader(fileInZipForReading);
		var returnContents = await streamReaderForCompat.ReadToEndAsync().ConfigureAwait(continueOnCapturedContext: false);
		fileInZipForReading.Close();

		return returnContents;
	}

	public static async Task<Dictionary<string, byte[]>> ReadZipEntriesAsBytesAsync(this ZipArchive zipArchive, IReadOnlyCollection<string> entryNames)
	{
		var entries = zipArchive.Entries
			.Where(x => entryNames.Contains(x.FullName))
			.ToList();

		// Every requested name must exist; a missing one throws before anything is read. The
		// dictionary is keyed by file name, so two entries with the same name in different folders
		// make Add throw.
		if (entries.Count != entryNames.Count)
			throw new ArgumentException($"Could not read canvas content entries (images). Expected count = {entryNames.Count}; Actual count = {entries.Count}");

		var contentItems = new Dictionary<string, byte[]>();
		foreach (var entry in entries)
		{
			using var fileInZipForReading = entry.Open();
			using (var memoryStream = new MemoryStream())
			{
				await fileInZipForReading.CopyToAsync(memoryStream).ConfigureAwait(continueOnCapturedContext: false);
				contentItems.Add(entry.Name, memoryStream.ToArray());
			}
		}

		return contentItems;
	}

	private static bool CheckIsEntryDirectory(ZipArchiveEntry entry)
	{
		// Zipping empty directories using the ZipArchive.CreateFromDirectory method or menu 'Send to' -> 'Compressed (zipped) folder'
		// in File Explorer, creates entries for the respective directories (with a trailing forward slash).
		// This doesn't happen with manual zipping, where folders with that hierarchy are manually added.
		// Trying to extract these directory entries could result in errors, and as such needs to be skipped.
		// According to reference code for this check https://github.com/dotnet/runtime/blob/4c65776f8c9652ec0a130d5d19f9c3fe1e2e23aa/src/libraries/System.IO.Compression.ZipFile/src/System/IO/Compression/ZipFileExtensions.cs

		int nameLength = entry.Name.Length;
		return nameLength is 0 ||
			   entry.Name[nameLength - 1] == '/' ||
			   entry.Name[nameLength - 1] == '\\';
	}

	/// <summary>
	/// Despite the name this runs synchronously. Sums declared uncompressed lengths, which come
	/// from the archive headers, and rewinds the stream so the caller can read it again; the stream
	/// must be seekable.
	/// </summary>
	public static long GetUncompressedSizeAsync(this Stream stream)
	{
		ArgumentNullException.ThrowIfNull(stream);

		long totalUncompressedSize = 0;

		using (var archive = new ZipArchive(stream, ZipArchiveMode.Read, leaveOpen: true))
		{
			foreach (var entry in archive.Entries)
			{
				if (!entry.FullName.EndsWith('/'))
					totalUncompressedSize += entry.Length;
			}
			// Reset the stream position to the beginning after processing
			stream.Seek(0, SeekOrigin.Begin);
			return totalUncompressedSize;
		}
	}
}
