using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Service.Contracts.Attachment;

namespace Dratavo.HelpDesk.Service.Attachment.RestApi.Providers
{
  /// <summary>
  /// Attachment service interface
  /// </summary>
  public interface IAttachmentProvider
  {
    /// <summary>
    /// Creates the attachment.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The attachment identifier.</returns>
    Task<AttachmentModel> CreateAttachment(HttpRequestMessage request, CancellationToken cancellationToken);

    /// <summary>
    /// Gets the downloadable stream.
    /// </summary>
    /// <param name="attachmentId">The attachment identifier.</param>
    /// <returns>The stream.</returns>
    Stream GetAttachment(string attachmentId);

    /// <summary>
    /// Gets the downloadable stream.
    /// </summary>
    /// <param name="files">The files to collect.</param>
    /// <returns>The stream.</returns>
    Stream GetAttachments(IEnumerable<SingleFileDownloadModel> files);


    /// <summary>
    /// Determines whether the specified attachment exists.
    /// </summary>
    /// <param name="attachmentId">The attachment identifier.</param>
    /// <returns>
    ///   <c>true</c> if the specified attachment exists; otherwise, <c>false</c>.
    /// </returns>
    bool AttachmentExists(string attachmentId);

    /// <summary>
    /// Deletes the attachment.
    /// </summary>
    /// <param name="attachmentId">The attachment identifier.</param>
    void DeleteAttachment(string attachmentId);

    /// <summary>
    /// Width and height are optional; the controller only passes positive values or null.
    /// </summary>
    Stream GetThumbnail(string attachmentId, string attachmentFileName, int? widthValue, int? heightValue);

    /// <summary>
    /// Used when no attachment is known; the caller names the result "default.thumb".
    /// </summary>
    Stream GetDefaultThumbnail(int? width, int? height);
  }
}
