using Dratavo.IoT.Common.Definitions.FileStoreModels;

namespace Dratavo.IoT.FileStoreService;

/// <summary>
/// Optional upload settings; unset properties keep the defaults below.
/// </summary>
public class FileUploadRequest
{
    // contains additional parameters for storing the file that need to be correctly set when uploading
    // these fields are optional and thus have defaults

    // specifies the destination path for the file in the file system
    public FileStoreFilePurpose FilePurpose { get; set; }

    // specifies whether contents of an already existing file should be replaced with the contents of what is being uploaded.
    public bool Overwrite { get; set; }

    // specifies whether the file content should be encrypted or not.
    public bool Encrypt { get; set; }

    // automatically sets visibility as true, which makes it visible to user both in metadata request and file download.
    public bool UserVisible { get; set; } = true;

    // automatically sets it as true, meaning it can be removed when ForceUncache is called or if file exceeds specified file size and must be removed to make space for it.
    public bool RemovalAllowedFromFS { get; set; } = true;

    // removal date as None means the file will never get scheduled for removal on BG thread.
    public DateTimeOffset? RemovalDate { get; set; }
}
