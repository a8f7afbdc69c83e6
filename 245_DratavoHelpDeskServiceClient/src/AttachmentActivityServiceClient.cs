using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using Dratavo.HelpDesk.Service.Contracts.Attachment;

namespace Dratavo.HelpDesk.Service.Client
{
    /// <summary>
    /// Client of the attachment routes of the activity service (which pass the files on to the attachment service).
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AttachmentActivityServiceClient : BasicConnection, IAttachmentActivityService
    {
        public AttachmentActivityServiceClient(IRestApiConfig config)
        {
            InitConnectionWithDefaults(config, new RestApiConfigModel
            {
                Name = "Activity",
                BaseUri = "https://localhost/sotixsight/activity/",
                PortNumber = 443,
                ApiEndPoints = new List<IEndPointConfig>
                {
                    new EndPointConfigElement { Name = "Activity", Path = "{0}" },
                    new EndPointConfigElement { Name = "Upload", Path = "attachments/upload" },
                    new EndPointConfigElement { Name = "ChildUpload", Path = "{0}/activities/attachments/upload" },
                    new EndPointConfigElement { Name = "CreateDownload", Path = "{0}/createDownload" }
                }
            });
        }

        /// <summary>
        /// Sends the bytes as the multipart field "file", named after attachment.FileName. With a
        /// parent id the upload goes to that activity's child route instead. A null content throws
        /// ArgumentNullException from ByteArrayContent.
        /// </summary>
        public async Task<AttachmentActivityModel> UploadAttachment(AttachmentModel attachment, byte[] content, int? parentActivityId)
        {
            var file = new ByteArrayContent(content);
            file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            // Disposing the form also disposes the file content it holds.
            using (var form = new MultipartFormDataContent { { file, "file", attachment.FileName } })
            using (var response = parentActivityId.HasValue
                ? await Connection.HttpPostAsync("ChildUpload", form, null, parentActivityId.Value.ToString())
                : await Connection.HttpPostAsync("Upload", form))
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<AttachmentActivityModel>();
            }
        }

        public async Task<ActivityModel> GetActivity(int activityId)
        {
            using (var response = await Connection.HttpGetAsync("Activity", null, activityId.ToString()))
            {
                EnsureSuccessStatusCode(response);
                // Unlike ActivityServiceClient.GetActivity, this result is converted with
                // ToInternalModel before it is returned.
                return (await response.Content.ReadAsAsync<ActivityModel>()).ToInternalModel();
            }
        }

        /// <summary>
        /// Posts with no body. returnUri goes with the request parameters, and the reply is read as
        /// a single string.
        /// </summary>
        public async Task<string> CreateDownload(int activityId, bool returnUri)
        {
            var parms = new Dictionary<string, object> { { "returnUri", returnUri } };
            using (var response = await Connection.HttpPostAsync("CreateDownload", null, parms, activityId.ToString()))
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<string>();
            }
        }
    }
}
