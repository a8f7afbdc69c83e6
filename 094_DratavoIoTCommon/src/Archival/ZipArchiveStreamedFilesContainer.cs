/*
 * Yields opened streams for a fixed set of zip entries and owns those streams and the archive
 * until Dispose.
 */
using System.IO.Compression;

namespace Dratavo.IoT.Common.Archival;

public class ZipArchiveStreamedFilesContainer : IStreamedFilesContainer<string>
{
	private readonly ZipArchive zipArchive;
	private readonly string[] entryNames;
	private List<Stream> streamsToDispose = [];

	public ZipArchiveStreamedFilesContainer(ZipArchive zipArchive, string[] entryNames)
	{
		this.zipArchive = zipArchive;
		this.entryNames = entryNames;
	}

	public IEnumerable<(string fileId, Stream content)> GetContent()
	{
		var entries = zipArchive.Entries.Where(x => entryNames.Contains(x.FullName)).ToList();
		// Entries are matched on FullName, so a missing name or a name repeated in entryNames
		// makes the counts differ. Because this is an iterator, the throw happens on first
		// enumeration, not when GetContent is called.
		if (entryNames.Length != entries.Count)
		{
			throw new ArgumentException($"Could not read canvas content entries (images). Expected count = {entryNames.Length}; Actual count = {entries.Count}");
		}

		foreach (var entry in entries)
		{
			var stream = entry.Open();
			streamsToDispose.Add(stream);

			// Yields entry.Name, the name without its folder path, not the FullName used for
			// matching.
			yield return (entry.Name, stream);
		}
	}

	public void Dispose()
	{
		streamsToDispose.ForEach(x => x.Dispose());
		zipArchive.Dispose();
	}
}
