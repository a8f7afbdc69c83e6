using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using Dratavo.HelpDesk.Framework.Configuration.Database.Interface;
using Dratavo.HelpDesk.Framework.Configuration.Providers;
using Dratavo.HelpDesk.Service.Attachment.RestApi;
using Dratavo.HelpDesk.Service.Attachment.RestApi.Providers;
using Dratavo.HelpDesk.Service.Contracts.Attachment;

namespace Dratavo.HelpDesk.Modules.TestDriver
{
    /// <summary>
    ///   attachment DIR   with the attachment settings stored (uploads and downloads under DIR, links valid 10 minutes):
    ///   uploads a file as the attachment controller does, creates a download link for a stored upload, reads the file
    ///   back through the link, then ages the link past its expiry and reads it again; prints the steps, the outcome last.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                var store = new MemorySettings();
                store.SetValue("AttachmentServiceConfig.MaxFileSize", null, null, "1");
                store.SetValue("AttachmentServiceConfig.DownloadExpiryTimeSpan", null, null, "00:10:00");
                store.SetValue("AttachmentServiceConfig.DownloadMaxExtensionTimeSpan", null, null, "01:00:00");
                store.SetValue("AttachmentServiceConfig.DownloadStorageDirectory", null, null, Path.Combine(args[1], "downloads"));
                store.SetValue("AttachmentServiceConfig.UploadStorageDirectory", null, null, Path.Combine(args[1], "uploads"));
                store.SetValue("AttachmentServiceConfig.DownloadUri", null, null, "http://127.0.0.1/attachment/download");
                var config = new DefaultConfigurationProvider(store).ReadConfiguration<AttachmentServiceConfig>();
                var folders = new FolderProvider(config);
                var attachments = new DefaultAttachmentProvider(new UniqueMultipartFormDataStreamProvider(folders, config), folders, new DefaultThumbnailProvider(folders));
                var downloads = new FolderDownloadProvider(folders, config);

                var upload = new MultipartFormDataContent { { new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes("ticket log")), "file", "\"log.txt\"" } };
                var request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1/attachment") { Content = upload };
                // The upload is stored, then given a Windows file ACL (deny execute to Everyone), which Mono does not support: the
                // provider removes the stored file and answers null, as the controller would pass on.
                AttachmentModel refused = attachments.CreateAttachment(request, CancellationToken.None).Result;
                Console.WriteLine("upload " + (refused == null ? "refused" : "stored") + ", files left " + Directory.GetFiles(folders.GetUploadPath()).Length);

                // A stored upload as the provider leaves it on Windows: the file under its generated identifier in the uploads folder.
                var attachment = new AttachmentModel { AttachmentId = Guid.NewGuid().ToString("N"), FileName = "log.txt" };
                File.WriteAllText(Path.Combine(folders.GetUploadPath(), attachment.AttachmentId), "ticket log");
                string link = downloads.CreateDownload(new SingleFileDownloadModel { AttachmentId = attachment.AttachmentId, FileName = attachment.FileName }, true);
                string downloadId = link.Substring(link.LastIndexOf('/') + 1);
                var download = (SingleFileDownloadModel)downloads.GetDownload(downloadId);
                using (var reader = new StreamReader(attachments.GetAttachment(download.AttachmentId)))
                {
                    Console.WriteLine("downloaded " + download.FileName + " " + reader.ReadToEnd());
                }

                File.SetLastWriteTimeUtc(Path.Combine(folders.GetDownloadPath(), downloadId), DateTime.UtcNow.AddMinutes(-11));
                Console.WriteLine("expired " + (downloads.GetDownload(downloadId) == null));
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Console.WriteLine("error " + ex.GetType().Name);
                return 1;
            }
        }

        private class MemorySettings : ISettingsDataProvider
        {
            private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

            public bool TryGetValue(string key, int? groupId, Guid? userInfoPublicId, out string value) => _values.TryGetValue(key + "|" + groupId + "|" + userInfoPublicId, out value);

            public void SetValue(string key, int? groupId, Guid? userInfoPublicId, string value) => _values[key + "|" + groupId + "|" + userInfoPublicId] = value;

            public void Delete(string key, int? groupId, Guid? userInfoPublicId) => _values.Remove(key + "|" + groupId + "|" + userInfoPublicId);
        }
    }
}
