namespace Dratavo.IoT.Common.Definitions.FileStoreModels;

public class FileStoreHeaders
{
    /// <summary>
    /// HTTP header name for overriding the file base download URL
    /// </summary>
    /// <remarks>
    /// When provided, this header's value will be used instead of the default FS hostname
    /// for generating file download URLs in the response.
    /// This is CarbideMobility specific and added as a workaround to connect models.
    /// </remarks>
    public const string OverrideFileBaseUrl = "fs-override-baseDownloadUrl";
    /// <summary>
    /// Name of the response header that carries the total item count of a collection.
    /// </summary>
    public const string CollectionTotalCount = "total-count";
}
