namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    using System.CodeDom.Compiler;

    /// <summary>
    /// Entity object for table dbo.[Tag]. Automatically generated.
    /// </summary>
    [GeneratedCode("NG Code Generator", "1.0")]
    public class TagData
    {
        public int TagId { get; set; }
        public int? TagGroupId { get; set; }
        public string Title { get; set; }
    }
}
