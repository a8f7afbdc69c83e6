namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    using System.CodeDom.Compiler;

    /// <summary>
    /// Entity object for table dbo.TagGroup. Automatically generated.
    /// </summary>
    [GeneratedCode("NG Code Generator", "1.0")]
    public class TagGroupData
    {
        public int TagGroupId { get; set; }
        public string Title { get; set; }
    }
}
