namespace Dratavo.HelpDesk.Service.Contracts.Attachment
{
    /// <summary>
    /// A stored upload: its identifier (the file name in the uploads folder), the original file name and size.
    /// </summary>
    public class AttachmentModel
    {
        public string AttachmentId { get; set; }

        public string FileName { get; set; }

        public long? FileSize { get; set; }
    }
}
