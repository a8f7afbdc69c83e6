namespace Dratavo.HelpDesk.Service.Contracts.Ticket
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// A ticket with what the search service adds from other services: the names of its users and its tags.
    /// </summary>
    [DataContract]
    public class ExtendedTicketModel : TicketModel
    {
        [DataMember(Name = "reporterName")]
        public string ReporterName { get; set; }

        [DataMember(Name = "assignee")]
        public string Assignee { get; set; }

        [DataMember(Name = "creationUser")]
        public string CreationUser { get; set; }

        [DataMember(Name = "resolutionUser")]
        public string ResolutionUser { get; set; }

        [DataMember(Name = "tags")]
        public IEnumerable<TagModel> Tags { get; set; }

        /// <summary>
        /// The fields the caller asked for; not sent.
        /// </summary>
        public IEnumerable<string> Fields { get; set; }
    }
}
