/*
 * Stores uploaded attachments as files in the upload folder given by IFolderProvider, using each
 * stored file's name as its attachment id. Uploads are written through
 * UniqueMultipartFormDataStreamProvider, then get an execute-deny rule and a thumbnail. A
 * cancelled or unexpectedly failed upload is removed through DeleteAttachment. Every lookup by id
 * goes through GetAttachmentPath, which returns null for paths outside the upload folder, and
 * reads, existence checks and deletes treat that null like a missing file. Multi-file downloads
 * are zipped in memory with duplicate names made unique, and all thumbnail work goes to
 * IThumbnailProvider.
 */
using NReco.VideoConverter;
using NReco.VideoInfo;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Service.Attachment.RestApi.Properties;
using Dratavo.HelpDesk.Service.Contracts.Attachment;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web;


namespace Dratavo.HelpDesk.Service.Attachment.RestApi.Providers
{
  /// <summary>
  /// The default attachment service
  /// </summary>
  public class DefaultAttachmentProvider : IAttachmentProvider
  {
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(DefaultAttachmentProvider));

    /// <summary>
    /// Initializes a new instance of the <see cref="DefaultAttachmentProvider"/> class.
    /// </summary>
    /// <param name="streamProvider">The stream provider</param>
    public DefaultAttachmentProvider(UniqueMultipartFormDataStreamProvider streamProvider, IFolderProvider folderProvider,
      IThumbnailProvider thumbnailProvider)
    {
      StreamProvider = streamProvider;
      FolderProvider = folderProvider;
      ThumbnailProvider = thumbnailProvider;
    }

    /// <summary>
    /// Gets or sets the stream provider.
    /// </summary>
    /// <value>
    /// The stream provider.
    /// </value>
    public UniqueMultipartFormDataStreamProvider StreamProvider { get; set; }

    private IFolderProvider FolderProvider { get; set; }

    /// <summary>
    /// Asks the folder provider on every access, so a changed upload path takes effect at once.
    /// </summary>
    private string UploadsPath
    {
      get { return FolderProvider.GetUploadPath(); }
    }

    private IThumbnailProvider ThumbnailProvider { get; set; }

    #region IAttachmentService Members

    /// <summary>
    /// Creates a new attachment.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>
    /// The attachment identifier.
    /// </returns>
    public async Task<AttachmentModel> CreateAttachment(HttpRequestMessage request, CancellationToken cancellationToken)
    {
      try
      {
        // Parses the multipart body and writes its file parts to disk through the stream provider
        // before any check runs. An IOException raised here is treated below as the size limit
        // being exceeded.
        await StreamProvider.ReadAsMultipartAsync(request, cancellationToken);

        // Only the part returned by GetFirstFile becomes the attachment; if there is no file part,
        // the method returns null.
        MultipartFileData mpFileData = StreamProvider.GetFirstFile();
        if (mpFileData != null)
        {
          // Adds an explicit deny of execute rights for Everyone on the stored file.
          // SetAccessRuleProtection(false, true) keeps the rules inherited from the folder in
          // effect alongside this one.
          FileSecurity fileSecurity = new FileSecurity();
          SecurityIdentifier world = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
          fileSecurity.AddAccessRule(new FileSystemAccessRule(world, FileSystemRights.ExecuteFile,
            AccessControlType.Deny));
          fileSecurity.SetAccessRuleProtection(false, true);
          File.SetAccessControl(mpFileData.LocalFileName, fileSecurity);

          // The stored file name serves as the attachment id, which GetAttachmentPath later
          // resolves against the upload folder.
          string attachmentId = Path.GetFileName(mpFileData.LocalFileName);

          // Multipart headers may quote the file name, so the quotes are trimmed. This is the
          // client's name, kept for downloads, and is not the name on disk.
          string fileName = mpFileData.Headers.ContentDisposition.FileName.Trim('"');
          long length = new FileInfo(mpFileData.LocalFileName).Length;

          // This path is built from UploadsPath rather than LocalFileName, so it points at the
          // upload only when the stream provider writes into that folder.
          string filePath = Path.Combine(UploadsPath, attachmentId);
          ThumbnailProvider.CreateThumbnail(fileName, filePath);

          return new AttachmentModel
          {
            AttachmentId = attachmentId,
            FileName = fileName,
            FileSize = length
          };
        }
        return null;
      }
      catch (Exception ex)
      {
        // Cancellation is checked first, so an IOException from an aborted request is logged as a
        // cancellation, cleaned up and returns null instead of reporting an oversize upload.
        if (ex is OperationCanceledException || cancellationToken.IsCancellationRequested)
        {
          Log.Info("Upload cancelled", ex);
        }
        else if (ex is IOException)
        {
          Log.Info("Upload max file size exceeded", ex);
          // Thrown before the cleanup below runs; the controller turns it into a 413 response.
          throw new InvalidInputException(Properties.Resources.Error_MaxUploadSizeExceeded);
        }
        else
        {
          Log.Error("Unknown error during upload", ex);
        }

        // Deletes the stored upload and its thumbnails using the name the stream provider
        // generated, then reports the failure by returning null.
        DeleteAttachment(StreamProvider.UniqueFileName);
        return null;
      }
    }

    /// <summary>
    /// Gets the downloadable stream.
    /// </summary>
    /// <param name="attachmentId">The attachment identifier.</param>
    /// <returns>
    /// The stream.
    /// </returns>
    public Stream GetAttachment(string attachmentId)
    {
      Log.TraceBegin();

      if (attachmentId == null)
      {
        throw new ArgumentNullException(nameof(attachmentId));
      }

      if (attachmentId.Length == 0)
      {
        throw new ArgumentException(@"No attachment specified.", nameof(attachmentId));
      }

      Stream result = null;

      string filePath = GetAttachmentPath(attachmentId);

      if (filePath != null && File.Exists(filePath))
      {
        // FileShare.Read lets concurrent downloads open the same file. The caller owns the
        // returned stream and must dispose it.
        result = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
      }

      Log.TraceEnd();
      return result;
    }

    /// <summary>
    /// Gets the downloadable stream.
    /// </summary>
    /// <param name="files">An enumeration of the individual files that should be zipped.</param>
    /// <returns>
    /// A stream that returns a zip file containing all the files.
    /// </returns>
    public Stream GetAttachments(IEnumerable<SingleFileDownloadModel> files)
    {
      Log.TraceBegin();

      if (files == null)
      {
        throw new ArgumentNullException(nameof(files));
      }

      // Records the names already in the zip, so repeated file names become distinct entries.
      HashSet<string> uniqueFileNames = new HashSet<string>();
      MemoryStream archiveStream = new MemoryStream();

      // leaveOpen is true, so disposing the archive writes the zip directory without closing
      // archiveStream, which is then returned.
      using (ZipArchive archive = new ZipArchive(archiveStream, ZipArchiveMode.Create, true))
      {
        foreach (SingleFileDownloadModel file in files)
        {
          // Each source stream is disposed once its bytes are copied. Missing files are logged and
          // skipped, so the zip may hold fewer entries than requested, or none at all.
          using (Stream stream = GetAttachment(file.AttachmentId))
          {
            // Only zip the file if it exists!
            if (stream != null)
            {
              string uniqueFileName = GetUniqueFileName(file.FileName, uniqueFileNames);

              Log.DebugFormat(CultureInfo.InvariantCulture, "Adding attachment - id:{0}, fileName:{1}, uniqueFileName:{2}",
                file.AttachmentId,
                file.FileName, uniqueFileName);
              ZipArchiveEntry fileItem = archive.CreateEntry(uniqueFileName);
              using (Stream entryStream = fileItem.Open())
              {
                stream.CopyTo(entryStream);
              }
            }
            else
            {
              Log.ErrorFormat(CultureInfo.InvariantCulture, "Attachment was not returned - id:{0}, fileName:{1}", file.AttachmentId,
                file.FileName);
            }
          }
        }
      }

      // Rewinds the stream so the response reads the zip from its first byte.
      archiveStream.Seek(0, SeekOrigin.Begin);

      Log.TraceEnd();
      return archiveStream;
    }

    /// <summary>
    /// Deletes the attachment.
    /// </summary>
    /// <param name="attachmentId">The attachment identifier.</param>
    public void DeleteAttachment(string attachmentId)
    {
      Log.TraceBegin();

      if (attachmentId == null)
      {
        throw new ArgumentNullException(nameof(attachmentId));
      }

      if (attachmentId.Length == 0)
      {
        throw new ArgumentException(@"No attachment specified.", nameof(attachmentId));
      }

      String filePath = GetAttachmentPath(attachmentId);
      if (filePath == null)
      {
        Log.WarnFormat("Attachment {0} does not exist in {1}.", attachmentId, UploadsPath);
        Log.TraceEnd();
        return;
      }

      // Thumbnails are deleted before the file check, so they are removed even when the attachment
      // file itself is already gone.
      ThumbnailProvider.DeleteThumbnails(attachmentId);

      if (File.Exists(filePath))
      {
        File.Delete(filePath);
      }
      else
      {
        Log.WarnFormat("Attachment {0} does not exist in {1}.", attachmentId, UploadsPath);
      }
      Log.TraceEnd();
    }

    /// <inheritdoc />
    public Stream GetThumbnail(string attachmentId, string attachmentFileName, int? widthValue, int? heightValue)
    {
      return ThumbnailProvider.GetThumbnail(attachmentId, attachmentFileName, widthValue, heightValue);
    }

    /// <inheritdoc />
    public Stream GetDefaultThumbnail(int? width, int? height)
    {
      return ThumbnailProvider.GetDefaultThumbnail(width, height);
    }

    /// <summary>
    /// Determines whether the specified attachment exists.
    /// </summary>
    /// <param name="attachmentId">The attachment identifier.</param>
    /// <returns>
    /// <c>true</c> if the specified attachment exists; otherwise, <c>false</c>.
    /// </returns>
    public bool AttachmentExists(string attachmentId)
    {
      if (attachmentId == null)
      {
        throw new ArgumentNullException(nameof(attachmentId));
      }

      // Null is already handled above, so this check only rejects an empty id.
      if (String.IsNullOrEmpty(attachmentId))
      {
        throw new ArgumentException(@"No attachment specified.", nameof(attachmentId));
      }

      string filePath = GetAttachmentPath(attachmentId);
      return filePath != null && File.Exists(filePath);
    }

    #endregion IAttachmentService Members

    private string GetAttachmentPath(string attachmentId)
    {
      string uploadsPath = UploadsPath;
      string basePath = Path.GetFullPath(String.IsNullOrEmpty(uploadsPath) ? "." : uploadsPath);
      string filePath = Path.GetFullPath(Path.Combine(basePath, attachmentId));
      string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
        ? basePath
        : basePath + Path.DirectorySeparatorChar;
      return filePath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? filePath : null;
    }

    /// <summary>
    /// Returns fileName unchanged the first time it is seen. For a repeat, it inserts an underscore
    /// and a new GUID before the extension, and it records the returned name either way. Example:
    /// a.txt twice gives a.txt, then a_&lt;guid&gt;.txt. The set compares names case-sensitively,
    /// so A.txt and a.txt both stay as they are.
    /// </summary>
    private static string GetUniqueFileName(string fileName, HashSet<string> fileNames)
    {
      Log.TraceBegin();

      if (fileName == null)
      {
        throw new ArgumentNullException(nameof(fileName));
      }
      if (fileNames == null)
      {
        throw new ArgumentNullException(nameof(fileNames));
      }

      Log.DebugFormat("Initial fileName:{0}", fileName);
      if (fileNames.Contains(fileName))
      {
        fileName = String.Format(CultureInfo.InvariantCulture, "{0}_{1}{2}", Path.GetFileNameWithoutExtension(fileName), Guid.NewGuid(),
          Path.GetExtension
              (fileName));
        Log.DebugFormat("Updated fileName:{0}", fileName);
      }

      fileNames.Add(fileName);

      Log.TraceEnd();
      return fileName;
    }
  }
}
