namespace Dratavo.HelpDesk.Service.Contracts.Ticket
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A group of tags.
    /// </summary>
    [DataContract]
    public class TagGroupModel
    {
        /// <summary>
        /// The id is an int and the title is free text.
        /// </summary>
        [DataMember(Name = "tagGroupId")]
        public int TagGroupId { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }
    }
}
