/*
 * Disposable container yielding each file's identifier paired with its contents stream.
 */
namespace Dratavo.Connect.Common;

public interface IStreamedFilesContainer<TFileId>: IDisposable
{
    IEnumerable<(TFileId fileName, Stream fileContents)> GetContent();
}
