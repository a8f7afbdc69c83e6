/*
 * Exposes the archive entries named in entryNames as name/stream pairs. The container owns the
 * archive and every stream it opens, and disposes them together.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Dratavo.Connect.Common.Archival
{
	public class ZipArchiveStreamedFilesContainer : IStreamedFilesContainer<string>, System.IDisposable
	{
		private readonly ZipArchive zipArchive;
		private readonly string[] entryNames;

		private readonly List<Stream> streamsToDispose = new();

		public ZipArchiveStreamedFilesContainer(ZipArchive zipArchive, string[] entryNames)
		{
			this.zipArchive = zipArchive;
			this.entryNames = entryNames;
		}

		public IEnumerable<(string fileName, Stream fileContents)> GetContent()
		{
			// Matching is exact against each entry's full path inside the archive, folders
			// included.
			var entries = zipArchive.Entries
				.Where(x => entryNames.Contains(x.FullName))
				.ToList();

			// Because this is an iterator, the count check and any exception happen on first
			// enumeration, not when GetContent is called. A name with no matching entry throws
			// here.
			if (entryNames.Length != entries.Count)
				throw new System.ArgumentException($"Could not read canvas content entries (images). Expected count = {entryNames.Length}; Actual count = {entries.Count}");

			foreach (var entry in entries)
			{
				var stream = entry.Open();
				streamsToDispose.Add(stream);
				// The yielded name is the entry's file name without its folder. Each enumeration
				// opens new streams, and all of them are kept for Dispose.
				yield return (entry.Name, stream);
			}
		}

		public void Dispose()
		{
			// The entry streams are disposed before the archive they read from.
			streamsToDispose.ForEach(x => x.Dispose());
			zipArchive.Dispose();
		}
	}
}
