namespace Dratavo.HelpDesk.Service.Contracts.Activity
{
    using System.Runtime.Serialization;

    /// <summary>
    /// An activity that carries an uploaded file.
    /// </summary>
    [DataContract]
    public class AttachmentActivityModel : ActivityModel
    {
        public AttachmentActivityModel()
        {
            // Every new instance is tagged "attachment", which sets it apart from other
            // ActivityModel kinds such as "note".
            ActivityType = "attachment";
        }

        [DataMember(Name = "fileId")]
        public string FileId { get; set; }

        [DataMember(Name = "fileName")]
        public string FileName { get; set; }

        /// <summary>
        /// The size is a long, so values beyond the int range fit.
        /// </summary>
        [DataMember(Name = "fileSize")]
        public long FileSize { get; set; }

        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }
    }
}
