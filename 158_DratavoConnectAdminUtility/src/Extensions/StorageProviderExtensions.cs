/*
 * Wraps the platform storage provider's single-item file and folder pickers so callers get back
 * one path string, or null when the user cancels. Both pickers turn an optional starting path into
 * a folder first, then pass the picked items through a shared conversion that maps each item's
 * local path to UNC form before the first one is taken.
 */
using Avalonia.Platform.Storage;
using Dratavo.Connect.Installer.Common;

namespace Dratavo.Connect.AdminUtility.Extensions
{
    public static class StorageProviderExtensions
    {
        public static async Task<string> OpenFilePickerAsync(
            this IStorageProvider storage,
            string browseTitle,
            IReadOnlyList<FilePickerFileType> filters,
            string suggestedStartLocation = null)
        {
            // With AllowMultiple false the picker yields at most one item, and cancelling yields
            // none, so the result is null.
            var results = await storage.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = browseTitle,
                AllowMultiple = false,
                FileTypeFilter = filters,
                SuggestedStartLocation = suggestedStartLocation is null
                    ? null
                    : await storage.TryGetFolderFromPathAsync(suggestedStartLocation),
            });
            return results.GetUncPath().FirstOrDefault();
        }

        /// <summary>
        /// Works like the file picker but without type filters; a null suggestedStartLocation
        /// leaves the start folder unset.
        /// </summary>
        public static async Task<string> OpenFolderPickerAsync(
            this IStorageProvider storage,
            string browseTitle,
            string suggestedStartLocation = null)
        {
            var results = await storage.OpenFolderPickerAsync(new FolderPickerOpenOptions
            {
                Title = browseTitle,
                AllowMultiple = false,
                SuggestedStartLocation = suggestedStartLocation is null
                    ? null
                    : await storage.TryGetFolderFromPathAsync(suggestedStartLocation),
            });
            return results.GetUncPath().FirstOrDefault();
        }

        /// <summary>
        /// Local paths are converted to UNC form so mapped network drives are returned as network
        /// paths.
        /// </summary>
        private static IEnumerable<string> GetUncPath(this IEnumerable<IStorageItem> items)
        {
            // The iterator is lazy, so FirstOrDefault converts only the first item and stops.
            foreach (var item in items)
            {
                var localPath = item.TryGetLocalPath();
                yield return Pathing.GetUNCPath(localPath);
            }
        }
    }
}
