namespace Dratavo.HelpDesk.Service.Contracts.Reporter
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A reporter (end user who reports tickets), as the reporter service shows a user-info record.
    /// </summary>
    [DataContract]
    public class ReporterModel
    {
        [DataMember(Name = "reporterId")]
        public int ReporterId { get; set; }

        [DataMember(Name = "firstName")]
        public string FirstName { get; set; }

        [DataMember(Name = "lastName")]
        public string LastName { get; set; }

        /// <summary>
        /// FullName is a separate member and is not computed from FirstName and LastName. Setting
        /// those two leaves it unchanged.
        /// </summary>
        [DataMember(Name = "fullName")]
        public string FullName { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }

        [DataMember(Name = "phoneNumber")]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// A bool defaults to false, so a reporter is read-only unless the flag is set.
        /// </summary>
        [DataMember(Name = "isEditable")]
        public bool IsEditable { get; set; }

        [DataMember(Name = "kind")]
        public string Kind { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "domain")]
        public string Domain { get; set; }
    }
}
