using Dratavo.HelpDesk.Service.Contracts.Attachment;

namespace Dratavo.HelpDesk.Service.Attachment.RestApi.Providers
{
  /// <summary>
  /// Download Provider interface
  /// </summary>
  public interface IDownloadProvider
  {
    /// <summary>
    /// Create a new temporary download.
    /// </summary>
    /// <param name="attachment">The attachment.</param>
    /// <param name="returnUri">If true, returns a full URI to downloadURI. If false, returns a string containing the downloadId. This
    /// second option can be used to extend the downloadId after the fact.
    /// <remarks>This option is used for outgoing emails so we can send a link without the token, allowing the report to be downloaded in a
    /// later session.</remarks>
    /// </param>
    /// <returns>The download URI or identifier.</returns>
    string CreateDownload(CreateDownloadModel attachment, bool returnUri);

    /// <summary>
    /// Gets the download.
    /// </summary>
    /// <param name="downloadId">The download identifier.</param>
    CreateDownloadModel GetDownload(string downloadId);

    /// <summary>
    /// Deletes the expired downloads.
    /// </summary>
    void DeleteExpiredDownloads();

    /// <summary>
    /// Extends the download.
    /// </summary>
    /// <param name="downloadId">The download identifier.</param>
    void ExtendDownload(string downloadId);
  }
}
