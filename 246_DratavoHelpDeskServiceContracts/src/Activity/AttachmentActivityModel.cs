namespace Dratavo.HelpDesk.Service.Contracts.Activity
{
    /// <summary>
    /// An activity that carries an uploaded file.
    /// </summary>
    public class AttachmentActivityModel : ActivityModel
    {
        public string FileId { get; set; }
    }
}
