/*
 * Exposes the attachment REST endpoints: uploads, deletion, creation and extension of download
 * links, and retrieval of files, thumbnails and MP4 video by download id. Every action passes
 * storage work to IAttachmentProvider and download records to IDownloadProvider, both injected
 * along with the config that GetConfig returns. GetDownload, GetThumbnail and GetVideoStream allow
 * anonymous callers and find the file only through a download id that CreateDownload issued. When
 * a provider returns null, the action answers with a 404. When the provider reports a failed
 * upload, CreateAttachment answers with a 413.
 */
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.RestApi.Controllers;
using Dratavo.HelpDesk.Framework.RestApi.Security;
using Dratavo.HelpDesk.Framework.SelfHost.Filters;
using Dratavo.HelpDesk.Service.Attachment.RestApi.Properties;
using Dratavo.HelpDesk.Service.Attachment.RestApi.Providers;
using Dratavo.HelpDesk.Service.Contracts.Attachment;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace Dratavo.HelpDesk.Service.Attachment.RestApi.Controllers
{
  /// <summary>
  /// The attachment controller
  /// </summary>
  [ClaimAuthorize("Service", "Attachment")]
  [LicenseAuthorize]
  [RoutePrefix("")]
  public class AttachmentController : BasicController
  {
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(AttachmentController));

    /// <summary>
    /// GetVideoStream compares this, ignoring case, with the last dot-separated part of the file
    /// name, so it carries no leading dot.
    /// </summary>
    private const string AcceptedVideoExtension = "mp4";

    /// <summary>
    /// Initializes a new instance of the <see cref="AttachmentController"/> class.
    /// </summary>
    /// <param name="attachmentProvider">The attachment service.</param>
    /// <param name="downloadProvider">The download service.</param>
    /// <param name="configSettings">A model containing server-side config </param>
    public AttachmentController(IAttachmentProvider attachmentProvider, IDownloadProvider downloadProvider,
      AttachmentServiceConfig configSettings)
    {
      Log.TraceBegin();

      AttachmentProvider = attachmentProvider;
      DownloadProvider = downloadProvider;
      ConfigSettings = configSettings;

      Log.TraceEnd();
    }

    private IAttachmentProvider AttachmentProvider { get; }

    private IDownloadProvider DownloadProvider { get; }

    /// <summary>
    /// GetConfig returns this as it is; no other action here reads it.
    /// </summary>
    private AttachmentServiceConfig ConfigSettings { get; }

    /// <summary>
    /// Gets the attachment service config.
    /// </summary>
    [HttpGet]
    [Route("config")]
    [Authorize]
    [OverrideAuthorization]
    public Task<AttachmentServiceConfig> GetConfig()
    {
      // OverrideAuthorization makes Web API skip the authorization filters declared on the
      // controller, so the plain Authorize attribute on this action alone decides who may read the
      // config.
      Log.TraceBegin();
      
      Log.TraceEnd();
      return Task.FromResult(ConfigSettings);
    }

    /// <summary>
    /// Creates a new attachment.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <exception cref="System.Web.Http.HttpResponseException">The maximum upload size was exceeded.</exception>
    /// <returns>
    /// The attachment identifier.
    /// </returns>
    [HttpPost]
    [Route]
    [MimeMultipart]
    public async Task<AttachmentModel> CreateAttachment(CancellationToken cancellationToken)
    {
      Log.TraceBegin();

      Log.Debug("Creating attachment");

      AttachmentModel result;
      try
      {
        // The provider reads the multipart body straight from the request. It returns null when no
        // file part is found or the upload fails or is cancelled, and that null becomes the
        // response body.
        result = await AttachmentProvider.CreateAttachment(Request, cancellationToken);
      }
      catch (InvalidInputException ex)
      {
        // The provider raises InvalidInputException when writing the upload fails with an
        // IOException, which it treats as exceeding the size limit. This maps it to 413, with the
        // provider's message as the body text.
        throw new HttpResponseException(new HttpResponseMessage
        {
          StatusCode = HttpStatusCode.RequestEntityTooLarge,
          Content = new StringContent(ex.Message)
        });
      }

      Log.TraceEnd();
      return result;
    }

    /// <summary>
    /// Deletes the attachment.
    /// </summary>
    /// <param name="attachmentId">The attachment identifier.</param>
    /// <exception cref="System.ArgumentNullException">attachmentId</exception>
    [Route("{attachmentId}")]
    [HttpDelete]
    public Task DeleteAttachment(string attachmentId)
    {
      Log.TraceBegin();

      if (attachmentId == null)
      {
        throw new ArgumentNullException(nameof(attachmentId));
      }

      // This runs synchronously. With DefaultAttachmentProvider, an unknown id or one outside the
      // upload folder only logs a warning, so deleting it still succeeds, while an empty id throws
      // ArgumentException.
      AttachmentProvider.DeleteAttachment(attachmentId);

      Log.TraceEnd();
      // Returns a completed task, because the work above has already finished.
      return Task.FromResult(0);
    }

    /// <summary>
    /// Creates the download and returns the uri.
    /// </summary>
    /// <param name="downloadDefinition">The download definition.</param>
    /// <param name="returnUri">If true, returns a full URI to downloadURI. If false, returns a string containing the downloadId. This
    /// second option can be used to extend the downloadId after the fact.
    /// <remarks>This option is used for outgoing emails so we can send a link without the token, allowing the report to be downloaded in a
    /// later session.</remarks>
    /// </param>
    /// <exception cref="ArgumentNullException">downloadDefinition is null</exception>
    /// <exception cref="NotFoundException">None of the attachments exist</exception>
    [HttpPost]
    [Route("createDownload")]
    [WarningMessageHeaderFilter]
    public Task<string> CreateDownload([FromBody] CreateDownloadModel downloadDefinition, bool returnUri)
    {
      Log.TraceBegin();

      if (downloadDefinition == null)
      {
        throw new ArgumentNullException(nameof(downloadDefinition));
      }
      // Existence is checked before a download is registered: a single-file download needs its
      // file, while a multi-file download needs at least one existing file.
      if (downloadDefinition is SingleFileDownloadModel)
      {
        SingleFileDownloadModel singleFileDownloadModel = (SingleFileDownloadModel)downloadDefinition;
        if (!AttachmentProvider.AttachmentExists(singleFileDownloadModel.AttachmentId))
        {
          throw new NotFoundException();
        }
      }
      else if (downloadDefinition is MultiFileDownloadModel)
      {
        MultiFileDownloadModel multiFileDownloadModel = (MultiFileDownloadModel)downloadDefinition;
        // Calls AttachmentExists once per listed file. With DefaultAttachmentProvider, a null or
        // empty AttachmentId in the list makes that call throw.
        int fileCount = multiFileDownloadModel.Files.Count(file => AttachmentProvider.AttachmentExists(file.AttachmentId));
        if (fileCount == 0)
        {
          throw new NotFoundException();
        }

        // Example: 5 files listed and 3 present give fileCount 3 and missingFileCount 2. The
        // download is still created with all 5 entries, and the warning reports 2.
        int missingFileCount = multiFileDownloadModel.Files.Count() - fileCount;
        if (missingFileCount > 0)
        {
          // The warning is stored in the request properties under this key instead of failing the
          // call, so the download is still created.
          Request.Properties["WarningMessageHeaderFilter.Message"] =
            string.Format(CultureInfo.CurrentCulture, Resources.Warning_MissingAttachments, missingFileCount);
        }
      }

      // Any other CreateDownloadModel subtype skips the existence checks and goes straight to the
      // provider. returnUri chooses between a full URI and a bare download id.
      string result = DownloadProvider.CreateDownload(downloadDefinition, returnUri);

      Log.TraceEnd();
      return Task.FromResult(result);
    }

    /// <summary>
    /// Creates the download and returns the download identifier.
    /// </summary>
    /// <param name="attachment">The attachment.</param>
    /// <exception cref="ArgumentNullException">attachment is null</exception>
    [Route("createDownload")]
    [HttpPost]
    public Task<string> CreateDownload([FromBody] CreateDownloadModel attachment)
    {
      // Shares the route of the overload above with returnUri fixed to false, so the caller
      // receives the bare download id.
      return CreateDownload(attachment, false);
    }

    /// <summary>
    /// Extends the download.
    /// </summary>
    /// <param name="downloadId">The download identifier.</param>
    /// <exception cref="ArgumentNullException">downloadId is null</exception>
    [Route("download/{downloadId}/extend")]
    [HttpPost]
    public void ExtendDownload(string downloadId)
    {
      Log.TraceBegin();

      if (downloadId == null)
      {
        throw new ArgumentNullException(nameof(downloadId));
      }

      // Passes straight to the download provider; no check of the id happens here beyond null.
      DownloadProvider.ExtendDownload(downloadId);

      Log.TraceEnd();
    }


    /// <summary>
    /// Gets download.
    /// </summary>
    /// <param name="downloadId">The download identifier.</param>
    /// <exception cref="System.ArgumentNullException">downloadId is null</exception>
    /// <exception cref="System.Web.Http.HttpResponseException">Download or attachment not found</exception>
    [AllowAnonymous]
    [Route("download/{downloadId}")]
    [HttpGet]
    public Task<HttpResponseMessage> GetDownload(string downloadId)
    {
      Log.TraceBegin();

      if (downloadId == null)
      {
        throw new ArgumentNullException(nameof(downloadId));
      }

      // Because the action allows anonymous callers, the download id alone gives access here. An
      // id the provider does not know yields null and a 404.
      CreateDownloadModel createDownloadModel = DownloadProvider.GetDownload(downloadId);

      if (createDownloadModel == null)
      {
        throw new HttpResponseException(HttpStatusCode.NotFound);
      }

      Stream fileStream = null;
      // A single-file download streams the stored file directly, and a multi-file download gets a
      // zip built by the provider. Any other model type leaves fileStream null, which gives a 404.
      if (createDownloadModel is SingleFileDownloadModel)
      {
        SingleFileDownloadModel singleModel = (SingleFileDownloadModel) createDownloadModel;
        string attachmentId = singleModel.AttachmentId;
        fileStream = AttachmentProvider.GetAttachment(attachmentId);
      }
      else if (createDownloadModel is MultiFileDownloadModel)
      {
        MultiFileDownloadModel multiModel = (MultiFileDownloadModel)createDownloadModel;
        // With DefaultAttachmentProvider this is an in-memory zip that is never null. If every
        // listed file is gone, the response is an empty archive rather than a 404.
        fileStream = AttachmentProvider.GetAttachments(multiModel.Files);
      }
      if (fileStream == null)
      {
        throw new HttpResponseException(HttpStatusCode.NotFound);
      }

      HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);

      // StreamContent takes ownership of the stream and disposes it together with the response.
      response.Content = new StreamContent(fileStream);
      // The "attachment" disposition asks the client to save the file instead of showing it. The
      // name comes from the download record, so for a zip it is whatever the creator of the
      // download supplied.
      response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
      {
        FileName = createDownloadModel.FileName
      };

      Log.TraceEnd();
      return Task.FromResult(response);
    }

    /// <summary>
    /// Serves a thumbnail for a download id. When returnDefault is true, it falls back to a default
    /// image if the id is missing, unknown or not a single-file download. Width and height are
    /// optional, but when given they must be positive, and they are passed to the thumbnail
    /// provider. When the feature toggle is off, the action throws NotFoundException before any
    /// other check.
    /// </summary>
    [AllowAnonymous]
    [Route("thumbnail/{downloadId}")]
    [HttpGet]
    public Task<HttpResponseMessage> GetThumbnail(string downloadId, int? width = null, int? height = null, bool returnDefault = true)
    {
      Log.TraceBegin();

      if (!FeatureToggles.IsEnabled("AttachmentThumbnail"))
      {
        throw new NotFoundException();
      }

      // Only a missing id without the fallback is rejected. With returnDefault true, a null id
      // simply selects the default thumbnail.
      if (downloadId == null && !returnDefault)
      {
        throw new ArgumentNullException(nameof(downloadId));
      }

      SingleFileDownloadModel singleFileDownloadModel = null;
      if (downloadId != null)
      {
        CreateDownloadModel createDownloadModel = DownloadProvider.GetDownload(downloadId);
        // A multi-file download is treated like an unknown id, because thumbnails are looked up
        // per single attachment.
        singleFileDownloadModel = createDownloadModel as SingleFileDownloadModel;
      }

      if (singleFileDownloadModel == null && !returnDefault)
      {
        throw new HttpResponseException(HttpStatusCode.NotFound);
      }

      Stream fileStream;
      string thumbnailFileName;
      // Example: height 0 or -5 gives a 400 with the formatted message, while null means no height
      // limit. The size checks run after the lookup, so with returnDefault false an unknown id
      // reports 404 even if the size is also bad.
      if (height != null && height <= 0)
      {
        HttpResponseMessage httpResponseMessage = new HttpResponseMessage();
        httpResponseMessage.StatusCode = HttpStatusCode.BadRequest;
        httpResponseMessage.Content =
          new StringContent(string.Format(CultureInfo.CurrentCulture,
            Resources.AttachmentController_GetThumbnail_Height_value_cannot_be_negative, height));
        throw new HttpResponseException(httpResponseMessage);
      }
      if (width != null && width <= 0)
      {
        HttpResponseMessage httpResponseMessage = new HttpResponseMessage();
        httpResponseMessage.StatusCode = HttpStatusCode.BadRequest;
        httpResponseMessage.Content =
          new StringContent(string.Format(CultureInfo.CurrentCulture,
            Resources.AttachmentController_GetThumbnail_Width_value_cannot_be_negative, width));
        throw new HttpResponseException(httpResponseMessage);
      }
      if (singleFileDownloadModel == null)
      {
        fileStream = AttachmentProvider.GetDefaultThumbnail(width, height);
        // Fixed file name for the inline disposition of the fallback image.
        thumbnailFileName = "default.thumb";
      }
      else
      {
        fileStream =
          AttachmentProvider.GetThumbnail(singleFileDownloadModel.AttachmentId, singleFileDownloadModel.FileName, width, height);
        // Example: report.pdf becomes report.thumb, and a name with no extension just gains
        // .thumb.
        thumbnailFileName = Path.ChangeExtension(singleFileDownloadModel.FileName, "thumb");
      }
      if (fileStream == null) {
        throw new HttpResponseException(HttpStatusCode.NotFound);
      }

      HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);

      response.Content = new StreamContent(fileStream);
      // The "inline" disposition lets the image be shown in place instead of saved.
      response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("inline")
      {
        FileName = thumbnailFileName
      };

      Log.TraceEnd();
      return Task.FromResult(response);
    }

    /// <summary>
    /// Streams an MP4 attachment with HTTP range support. It serves only single-file downloads
    /// whose stored file exists and whose name ends in .mp4. A null id throws
    /// ArgumentNullException, the feature toggle being off throws NotFoundException, and every
    /// other failure gives a 404.
    /// </summary>
    [AllowAnonymous]
    [Route("video/{downloadId}")]
    [HttpGet]
    public Task<HttpResponseMessage> GetVideoStream(string downloadId)
    {
      Log.TraceBegin();

      if (!FeatureToggles.IsEnabled("VideoStreaming"))
      {
        throw new NotFoundException();
      }
      
      if (downloadId == null)
      {
        throw new ArgumentNullException(nameof(downloadId));
      }

      SingleFileDownloadModel singleFileDownloadModel = DownloadProvider.GetDownload(downloadId) as SingleFileDownloadModel;

      if (singleFileDownloadModel == null)
      {
        throw new HttpResponseException(HttpStatusCode.NotFound);
      }

      string attachmentId = singleFileDownloadModel.AttachmentId;
      if (attachmentId == null)
      {
        throw new HttpResponseException(HttpStatusCode.NotFound);
      }

      Stream fileStream = AttachmentProvider.GetAttachment(attachmentId);

      if (fileStream == null)
      {
        throw new HttpResponseException(HttpStatusCode.NotFound);
      }

      // Example: clip.MP4 splits into clip and MP4 and passes. movie.mp4.txt ends in txt and a
      // bare mp4 has only one part, so both give 404. Only the name is checked; the file content
      // is not inspected.
      string[] filePathFragments =singleFileDownloadModel.FileName.Split(new char[]{'.'});
      if (filePathFragments.Length < 2 || !filePathFragments.ElementAt(filePathFragments.Length - 1).Equals(AcceptedVideoExtension, StringComparison.OrdinalIgnoreCase))
      {
        throw new HttpResponseException(HttpStatusCode.NotFound);
      }


      HttpResponseMessage response = CreateVideoStreamResponse(fileStream, singleFileDownloadModel);

      Log.TraceEnd();
      return Task.FromResult(response);
    }

    /// <summary>
    /// Builds a 206 response covering the byte range the client asked for, or the whole file if it
    /// asked for none.
    /// </summary>
    private HttpResponseMessage CreateVideoStreamResponse(Stream fileStream, SingleFileDownloadModel attachmentModel)
    {
      Log.TraceBegin();

      HttpResponseMessage httpResponseMessage = new HttpResponseMessage();

      RangeHeaderValue rangeHeaderValue = Request.Headers.Range;
      // A missing Range header, or one with no ranges, becomes bytes=0-, meaning from the first
      // byte to the end. The reply is then still a 206 that covers the full file.
      if (rangeHeaderValue==null || rangeHeaderValue.Ranges.FirstOrDefault() == null)
      {
        rangeHeaderValue = new RangeHeaderValue(0, null);
      }

      // Advertising byte ranges lets players seek by sending Range headers on later requests.
      httpResponseMessage.Headers.AcceptRanges.Add("bytes");
      httpResponseMessage.StatusCode = HttpStatusCode.PartialContent;

      string mediaType = "video/mp4";
      
      // ByteRangeStreamContent serves only the requested range of the stream. The media type is
      // always video/mp4, which matches the extension check in GetVideoStream.
      httpResponseMessage.Content = new ByteRangeStreamContent(fileStream, rangeHeaderValue, new MediaTypeWithQualityHeaderValue(mediaType));
      httpResponseMessage.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("inline")
      {
        FileName = attachmentModel.FileName
      };

      Log.TraceEnd();
      return httpResponseMessage;
    }
  }
}
