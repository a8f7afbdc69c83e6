namespace Dratavo.HelpDesk.Service.Contracts.Ticket
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A tag that can be associated with tickets.
    /// </summary>
    [DataContract]
    public class TagModel
    {
        [DataMember(Name = "tagId")]
        public int? TagId { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "tagGroupId")]
        public int? TagGroupId { get; set; }

        /// <summary>
        /// Predefined tags belong to a tag group; user-defined ones are created without one.
        /// </summary>
        public TagType GetTagType => TagGroupId.HasValue ? TagType.system : TagType.user;
    }
}
