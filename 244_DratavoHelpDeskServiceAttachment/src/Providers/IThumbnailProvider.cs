using System.Drawing;
using System.IO;

namespace Dratavo.HelpDesk.Service.Attachment.RestApi.Providers
{
    /// <summary>
    /// Contract for making, fetching and deleting attachment previews; width and height are
    /// nullable throughout so callers can leave sizing unset.
    /// </summary>
    public interface IThumbnailProvider
    {
        /// <summary>
        /// Gets the image thumbnail.
        /// </summary>
        /// <param name="attachmentId">The attachment id.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        Stream GetThumbnail(string attachmentId, string fileName, int? width, int? height);

        /// <summary>
        /// Overload without width, height or thumbFilePath.
        /// </summary>
        Image CreateThumbnail(string fileName, string filePath);

        Image CreateThumbnail(string fileName, string filePath, int? width, int? height);

        /// <summary>
        /// Widest overload, taking an explicit thumbFilePath for the preview's location; the
        /// shorter overloads leave it out.
        /// </summary>
        Image CreateThumbnail(string fileName, string filePath, int? width, int? height, string thumbFilePath);

        /// <summary>
        /// Deletes the thumbnails.
        /// </summary>
        /// <param name="attachmentId">The attachment unique identity.</param>
        void DeleteThumbnails(string attachmentId);

        /// <summary>
        /// Gets the default thumbnail.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        Stream GetDefaultThumbnail(int? width, int? height);
    }
}
