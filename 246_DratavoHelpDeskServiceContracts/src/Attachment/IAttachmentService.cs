namespace Dratavo.HelpDesk.Service.Contracts.Attachment
{
    using System.Threading.Tasks;
    using Dratavo.HelpDesk.Framework.Client.Connection;

    /// <summary>
    /// The attachment service: the stored files.
    /// </summary>
    public interface IAttachmentService : IBasicConnection
    {
        Task DeleteAttachment(string fileId);
    }
}
