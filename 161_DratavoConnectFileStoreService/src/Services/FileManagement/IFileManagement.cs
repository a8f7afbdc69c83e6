/*
 * Storage-level contract for file entries. It covers paged queries, lookup by token, adding or
 * inserting content through an IFileProvider, and opening data streams, with a flag for encrypted
 * files. It also covers checking physical files, creating folders, updating metadata and removal
 * dates, counting and deleting. It works with FileStoreEntry records rather than the view types
 * that IFileService returns.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.FileStoreService.Models;
using Dratavo.Connect.FileStoreService.Pagination;

namespace Dratavo.Connect.FileStoreService.Services.FileManagement;

public interface IFileManagement
{
    /// <summary>
    /// Returns the requested page together with the count of all matching entries.
    /// </summary>
    Task<(List<FileStoreEntry> entries, int totalCount)> GetItemsAsync(FileStoreItemsQuery itemsQuery);
    
    Task<FileStoreEntry?> GetFileStoreEntryByTokenAsync(string fileStoreKey);
    
    Task<FileStoreEntry> AddFileStoreEntryAsync(IFileProvider streamProvider, string folderPath, FileUploadRequest uploadRequest);

    /// <summary>
    /// Takes the already loaded entry plus an optional offset at which the new content is placed.
    /// </summary>
    Task<FileStoreEntry> InsertIntoFileStoreEntryAsync(FileStoreEntry existingEntry, IFileProvider streamProvider, long? contentOffset);

    Task<Stream> GetDataStreamForFileAsync(string path, bool encrypted);

    bool PhysicalFileExists(string path);

    Task<bool> TryUpdateFileStoreEntryAsync(FileMetadataUpdateRequest updateRequest);
    
    Task UpdateMultipleRemovalDatesAsync(FileListRemovalUpdateRequest updateRequest);

    void CreateFolderIfNotExist(string path);

    Task<List<FileStoreEntry>> GetItemsScheduledForRemovalAsync();
    
    Task<List<FileStoreEntry>> DeleteMultipleAsync(string[] fileTokens);

    Task<FileStoreTotalCount> GetFileCountAsync();
    
    Task<FileStoreEntry?> DeleteFileByTokenAsync(string token, bool suppressException = false);

}
