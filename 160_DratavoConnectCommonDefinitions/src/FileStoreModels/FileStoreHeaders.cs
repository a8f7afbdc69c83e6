/*
 * Holds two header name constants: one overrides the base download URL and one carries a
 * collection's total count.
 */
namespace Dratavo.Connect.Common.Definitions.FileStoreModels
{
    public class FileStoreHeaders
    {
        public const string OverrideFileBaseUrl = "fs-override-baseDownloadUrl";
        public const string CollectionTotalCount = "total-count";
    }
}
