namespace Dratavo.HelpDesk.Service.Contracts.Group
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A help-desk group.
    /// </summary>
    [DataContract]
    public class GroupModel
    {
        [DataMember(Name = "groupId")]
        public int GroupId { get; set; }

        [DataMember(Name = "groupName")]
        public string GroupName { get; set; }

        /// <summary>
        /// A bool defaults to false, so a group counts as enabled unless the flag is set.
        /// </summary>
        [DataMember(Name = "isDisabled")]
        public bool IsDisabled { get; set; }
    }
}
