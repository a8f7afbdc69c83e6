using System.Security.Cryptography;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Serilog;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.FileStoreService.DataAccess;
using Dratavo.Connect.FileStoreService.DataAccess.Models;
using Dratavo.Connect.FileStoreService.ErrorHandling;
using Dratavo.Connect.FileStoreService.ErrorHandling.Exceptions;
using Dratavo.Connect.FileStoreService.Helpers;
using Dratavo.Connect.FileStoreService.Options;
using Dratavo.Connect.FileStoreService.Pagination;

namespace Dratavo.Connect.FileStoreService.Services.FileManagement;

/// <summary>
/// Files live under the root folder as {purpose folder}/{token}.{extension}; their metadata lives
/// in the FileMetadata table. The file is written first, then the row.
/// </summary>
public class FileManagement(FileStoreDbContext dbContext, IOptions<FileStoreOptions> options, IDataProtector dataProtector, IMapper mapper)
    : IFileManagement
{
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    private readonly string rootFolder = options.Value.RootFolderName;

    /// <summary>
    /// The returned count covers every row that passes the filters, not just the page. It is taken
    /// before sorting and paging.
    /// </summary>
    public async Task<(List<FileStoreEntry> entries, int totalCount)> GetItemsAsync(FileStoreItemsQuery itemsQuery)
    {
        IQueryable<FileMetadata> items = dbContext.FileMetadata.AsNoTracking();
        if (!string.IsNullOrEmpty(itemsQuery.Query))
        {
            items = items.Where(x => x.Name.Contains(itemsQuery.Query));
        }

        if (itemsQuery.FilestoreFilePurpose is { } filePurpose)
        {
            string folderPath = filePurpose.ToFolderPath();
            items = items.Where(x => x.FolderPath == folderPath);
        }

        // The time is read once, so both removal comparisons use the same instant.
        var now = DateTimeOffset.UtcNow;
        // OnlyActive keeps rows with no removal date or a future one. OnlyRemoved never matches a
        // row with no removal date, since a null comparison in SQL is not true. Any other filter
        // value applies no removal filter.
        items = itemsQuery.RemovalFilter switch
        {
            FileRemovalFilter.OnlyActive => items.Where(x => x.RemovalDate == null || x.RemovalDate > now),
            FileRemovalFilter.OnlyRemoved => items.Where(x => x.RemovalDate <= now),
            _ => items
        };

        // Counting runs on the filtered query before OrderBy, Skip and Take are added.
        int totalCount = await items.CountAsync();
        var orderBy = SelectorsMap.OrderBy[itemsQuery.SortProperty];
        items = itemsQuery.SortAsc ? items.OrderBy(orderBy) : items.OrderByDescending(orderBy);
        var page = await items.Skip(itemsQuery.Skip).Take(itemsQuery.Take).ToListAsync();
        return (page.Select(mapper.Map<FileStoreEntry>).ToList(), totalCount);
    }

    public async Task<FileStoreEntry?> GetFileStoreEntryByTokenAsync(string fileStoreKey)
    {
        var row = await dbContext.FileMetadata.AsNoTracking().FirstOrDefaultAsync(x => x.Token == fileStoreKey);
        return row == null ? null : mapper.Map<FileStoreEntry>(row);
    }

    /// <summary>
    /// With Overwrite, a file of the same name and folder keeps its token and gets the new content;
    /// otherwise a new token is issued.
    /// </summary>
    public async Task<FileStoreEntry> AddFileStoreEntryAsync(IFileProvider streamProvider, string folderPath, FileUploadRequest uploadRequest)
    {
        // The lookup is tracked, not AsNoTracking, so mapping the new entry onto it below is saved
        // as an update.
        FileMetadata existing = streamProvider.Overwrite
            ? await dbContext.FileMetadata.FirstOrDefaultAsync(x => x.Name == streamProvider.FileName && x.FolderPath == folderPath)
            : null;

        // With Overwrite and a match, the token stays the same, so Location points at the old file
        // and FileMode.Create replaces it.
        var entry = new FileStoreEntry
        {
            Name = streamProvider.FileName,
            FolderPath = folderPath,
            Token = existing?.Token ?? Guid.NewGuid().ToString(),
            Extension = PathExtensions.GetExtensionWithoutDot(streamProvider.FileName),
            UserVisible = uploadRequest.UserVisible,
            Encrypted = streamProvider.Encrypt,
            RemovalDate = uploadRequest.RemovalDate,
            RemovalAllowedFromFS = uploadRequest.RemovalAllowedFromFS,
            Description = streamProvider.Description,
            LastModified = DateTimeOffset.UtcNow
        };

        (entry.Size, entry.Sha256Hash) = await WriteFileAsync(entry.Location(rootFolder), streamProvider.File, entry.Encrypted);

        if (existing != null)
        {
            // This copies the new values onto the tracked row, so SaveChanges issues an update
            // instead of adding a second row with the same token.
            mapper.Map(entry, existing);
        }
        else
        {
            dbContext.FileMetadata.Add(mapper.Map<FileMetadata>(entry));
        }

        await dbContext.SaveChangesAsync();
        return entry;
    }

    /// <summary>
    /// Writes the content at contentOffset, or appends it when no offset is given.
    /// </summary>
    public async Task<FileStoreEntry> InsertIntoFileStoreEntryAsync(FileStoreEntry existingEntry, IFileProvider streamProvider, long? contentOffset)
    {
        string path = existingEntry.Location(rootFolder);
        // FileMode.Open throws if the stored file is missing. No row is touched in that case.
        await using (var file = new FileStream(path, FileMode.Open, FileAccess.ReadWrite))
        {
            // With no offset the content is appended at the end of the file.
            long offset = contentOffset ?? file.Length;
            // An offset equal to the length is allowed and appends. A larger one would leave a
            // gap, so it is refused, and so is a negative one.
            if (offset < 0 || offset > file.Length)
            {
                throw new InvalidArgumentException(ErrorCode.FailedFileOperation, nameof(contentOffset));
            }

            // Bytes from the offset on are overwritten, and the file only grows if the content
            // runs past the old end. For example, a 100-byte file written at offset 40 with 100
            // bytes ends up 140 bytes long.
            file.Position = offset;
            await streamProvider.File.CopyToAsync(file);
            await file.FlushAsync();
            // The stream is rewound so the hash covers the whole file as it is on disk after the
            // write, not only the inserted part.
            file.Position = 0;
            existingEntry.Size = file.Length;
            existingEntry.Sha256Hash = Convert.ToHexString(await SHA256.HashDataAsync(file));
        }

        existingEntry.LastModified = DateTimeOffset.UtcNow;
        // FirstAsync throws if the row was removed after the caller read the entry.
        var row = await dbContext.FileMetadata.FirstAsync(x => x.Token == existingEntry.Token);
        mapper.Map(existingEntry, row);
        await dbContext.SaveChangesAsync();
        return existingEntry;
    }

    public async Task<Stream> GetDataStreamForFileAsync(string path, bool encrypted)
    {
        // For plain files the open stream is handed to the caller, who owns it and must dispose
        // it.
        var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, useAsync: true);
        if (!encrypted)
        {
            return file;
        }

        // For encrypted files the file stream is disposed once decryption returns, and only the
        // decrypted stream goes back to the caller.
        await using (file)
        {
            return await dataProtector.DecryptFromStreamAsync(file);
        }
    }

    public bool PhysicalFileExists(string path) => File.Exists(path);

    public async Task<bool> TryUpdateFileStoreEntryAsync(FileMetadataUpdateRequest updateRequest)
    {
        // The row is tracked, so the two assignments below are saved by SaveChanges.
        var row = await dbContext.FileMetadata.FirstOrDefaultAsync(x => x.Token == updateRequest.Token);
        if (row == null)
        {
            return false;
        }

        // Both fields are always overwritten, so a null in the request clears the stored value.
        row.RemovalDate = updateRequest.RemovalDate;
        row.Description = updateRequest.Description;
        await dbContext.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Sets the removal date of the purpose's files, limited to the given tokens when there are any.
    /// </summary>
    public async Task UpdateMultipleRemovalDatesAsync(FileListRemovalUpdateRequest updateRequest)
    {
        string folderPath = updateRequest.FilePurpose.ToFolderPath();
        var rows = dbContext.FileMetadata.Where(x => x.FolderPath == folderPath);
        // A null or empty token list leaves the filter at folder level, so every file of the
        // purpose is updated.
        if (updateRequest.FileTokens is { Length: > 0 } tokens)
        {
            rows = rows.Where(x => tokens.Contains(x.Token));
        }

        // ExecuteUpdateAsync runs as a single UPDATE in the database. It bypasses the change
        // tracker and needs no SaveChanges.
        await rows.ExecuteUpdateAsync(upd => upd.SetProperty(x => x.RemovalDate, updateRequest.RemovalDate));
    }

    /// <summary>
    /// Directory.CreateDirectory does nothing when the folder already exists.
    /// </summary>
    public void CreateFolderIfNotExist(string path) => Directory.CreateDirectory(path);

    /// <summary>
    /// Files past their removal date that the store itself may remove.
    /// </summary>
    public async Task<List<FileStoreEntry>> GetItemsScheduledForRemovalAsync()
    {
        var now = DateTimeOffset.UtcNow;
        // Rows with no removal date, or with RemovalAllowedFromFS false, are never returned,
        // however old they are.
        var rows = await dbContext.FileMetadata.AsNoTracking()
                                  .Where(x => x.RemovalAllowedFromFS && x.RemovalDate != null && x.RemovalDate <= now)
                                  .ToListAsync();
        return rows.Select(mapper.Map<FileStoreEntry>).ToList();
    }

    public async Task<List<FileStoreEntry>> DeleteMultipleAsync(string[] fileTokens)
    {
        // Tokens with no row are skipped silently. The returned list holds only files that were
        // found.
        var rows = await dbContext.FileMetadata.Where(x => fileTokens.Contains(x.Token)).ToListAsync();
        var entries = rows.Select(mapper.Map<FileStoreEntry>).ToList();
        // All physical files are deleted before the rows are removed. If one delete throws, no row
        // is removed, but files deleted earlier stay gone.
        entries.ForEach(DeletePhysicalFile);
        dbContext.FileMetadata.RemoveRange(rows);
        await dbContext.SaveChangesAsync();
        return entries;
    }

    public async Task<FileStoreTotalCount> GetFileCountAsync()
    {
        // Counting is grouped by folder in the database. The folders are then mapped to purposes
        // in memory.
        var countByFolder = await dbContext.FileMetadata.GroupBy(x => x.FolderPath)
                                           .Select(x => new { FolderPath = x.Key, Count = x.Count() })
                                           .ToListAsync();
        // When several folders map to one purpose, their counts are added. For example, folders
        // with 3 and 4 files under the same purpose give 7.
        var countByFilePurpose = countByFolder.GroupBy(x => x.FolderPath.ToFileStoreFilePurpose())
                                              .ToDictionary(x => x.Key, x => x.Sum(y => y.Count));
        return new FileStoreTotalCount { CountByFilePurpose = countByFilePurpose, TotalCount = countByFilePurpose.Values.Sum() };
    }

    public async Task<FileStoreEntry?> DeleteFileByTokenAsync(string token, bool suppressException = false)
    {
        try
        {
            var row = await dbContext.FileMetadata.FirstOrDefaultAsync(x => x.Token == token);
            if (row == null)
            {
                return null;
            }

            var entry = mapper.Map<FileStoreEntry>(row);
            // The file is deleted before the row. A missing file does not stop the row from being
            // removed.
            DeletePhysicalFile(entry);
            dbContext.FileMetadata.Remove(row);
            await dbContext.SaveChangesAsync();
            return entry;
        }
        catch (Exception e) when (suppressException)
        {
            Log.Error(e, "Failed to delete file {Token}", token);
            return null;
        }
    }

    private void DeletePhysicalFile(FileStoreEntry entry)
    {
        string path = entry.Location(rootFolder);
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    /// <summary>
    /// Size and SHA-256 are those of the plain content, also when the file is stored encrypted.
    /// </summary>
    private async Task<(long size, string sha256Hash)> WriteFileAsync(string path, Stream content, bool encrypt)
    {
        // FileStream does not create missing folders, so the purpose folder is created first.
        CreateFolderIfNotExist(Path.GetDirectoryName(path));
        // The content stream must be seekable. It is rewound because the caller may already have
        // read it.
        content.Position = 0;
        string sha256Hash = Convert.ToHexString(await SHA256.HashDataAsync(content));
        long size = content.Length;
        // The stream is rewound again after hashing, so the copy starts from the first byte.
        content.Position = 0;

        // The encrypted stream is null for plain files. await using accepts a null resource.
        await using Stream encrypted = encrypt ? await dataProtector.EncryptToStreamAsync(content) : null;
        // FileMode.Create truncates an existing file, which is how an overwrite replaces the old
        // content.
        await using var file = new FileStream(path, FileMode.Create, FileAccess.Write);
        await (encrypted ?? content).CopyToAsync(file);
        return (size, sha256Hash);
    }
}
