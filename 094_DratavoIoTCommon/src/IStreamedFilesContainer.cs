namespace Dratavo.IoT.Common;

/// <summary>
/// In the zip implementation the yielded streams belong to the container, so read them before
/// disposing it.
/// </summary>
public interface IStreamedFilesContainer<TFileId> : IDisposable
{
	/// <summary>
	/// Iterates through all files.
	/// </summary>
	/// <returns>is a <see cref="IEnumerable{T}"/> of a tuple with extracted file identifier and a <see cref="Stream"/> of the content.</returns>
	IEnumerable<(TFileId fileId, Stream content)> GetContent();
}
