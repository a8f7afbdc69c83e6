using System.Data.SqlClient;

namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
    /// <summary>
    /// Attachment activity data.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    public class AttachmentActivityData : IActivityTypeData
    {
        /// <summary>
        /// Gets or sets the identifier of the activity.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int ActivityId { get; set; }

        /// <summary>
        /// Gets or sets the size of the file.
        /// </summary>
        /// <value>
        /// The size of the file.
        /// </value>
        public long FileSize { get; set; }

        /// <summary>
        /// Gets or sets the file identifier.
        /// </summary>
        /// <value>
        /// The file identifier.
        /// </value>
        public string FileId { get; set; }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Initializes a new instance of the Dratavo.HelpDesk.Service.Activity.Database.Interface.AttachmentActivityData class.
        /// </summary>
        public AttachmentActivityData()
        {
        }
    }
}
