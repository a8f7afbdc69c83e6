namespace Dratavo.HelpDesk.Service.Contracts.Activity
{
    using System.Threading.Tasks;
    using Dratavo.HelpDesk.Framework.Client.Connection;
    using Dratavo.HelpDesk.Service.Contracts.Attachment;

    /// <summary>
    /// The attachments of activity streams: upload as a child attachment activity, time-limited download links.
    /// </summary>
    public interface IAttachmentActivityService : IBasicConnection
    {
        Task<AttachmentActivityModel> UploadAttachment(AttachmentModel attachment, byte[] content, int? parentActivityId);

        Task<ActivityModel> GetActivity(int activityId);

        /// <summary>
        /// A download of the file of an attachment activity: its full URI, or only its identifier.
        /// </summary>
        Task<string> CreateDownload(int activityId, bool returnUri);
    }
}
