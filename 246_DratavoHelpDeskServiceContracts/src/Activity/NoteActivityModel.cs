namespace Dratavo.HelpDesk.Service.Contracts.Activity
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A note in an activity stream.
    /// </summary>
    [DataContract]
    public class NoteActivityModel : ActivityModel
    {
        public NoteActivityModel()
        {
            // Every new instance is tagged "note".
            ActivityType = "note";
        }

        [DataMember(Name = "noteText")]
        public string NoteText { get; set; }

        /// <summary>
        /// A note is not private unless isPrivate is true, because a bool defaults to false.
        /// </summary>
        [DataMember(Name = "isPrivate")]
        public bool IsPrivate { get; set; }
    }
}
