/*
 * Application-level file operations used by the controllers. They list and read file views and
 * open download streams together with their file names. They also upload and insert content,
 * update metadata and removal dates, delete, count files, and remove files whose removal is due.
 */
using System.IO;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.FileStoreService.Models;
using Dratavo.Connect.FileStoreService.Pagination;

namespace Dratavo.Connect.FileStoreService.Services;

public interface IFileService
{
    void Stop();

    Task<PaginatedItems<FileStoreView>> GetFileStoreViewListAsync(FileStoreItemsQuery itemsQuery);
    Task<IFileStoreView> GetFileStoreViewByTokenAsync(string token, bool checkCertificate);
    /// <summary>
    /// Returns the stream together with the file name to offer the client.
    /// </summary>
    Task<(Stream stream, string fileName)> GetDataStreamForDownloadAsync(string token);

    Task<IFileStoreView> UploadFileAsync(IncomingFileInfo fileInfo, FileUploadRequest fileUploadRequest);

    Task<IFileStoreView> InsertIntoFileAsync(
        IncomingFileInfo fileInfo,
        string token,
        long? contentOffset
    );

    Task<bool> DeleteFileAsync(string token, bool suppressException = false);

    Task UpdateFileMetadataAsync(FileMetadataUpdateRequest updateRequest);

    Task DeleteMultipleAsync(string[] fileTokens);

    Task<int> RemoveFilesScheduledForRemovalAsync();

    Task UpdateRemovalMultipleFilesAsync(FileListRemovalUpdateRequest updateRequest);

    Task<FileStoreTotalCount> GetFileCountAsync();
}
