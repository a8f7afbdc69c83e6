namespace Dratavo.HelpDesk.Service.Contracts.Reporter
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A reporter to be created.
    /// </summary>
    [DataContract]
    public class NewReporterModel
    {
        /// <summary>
        /// There is no reporterId here. ReporterModel carries one alongside these same four fields.
        /// </summary>
        [DataMember(Name = "firstName")]
        public string FirstName { get; set; }

        [DataMember(Name = "lastName")]
        public string LastName { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }

        [DataMember(Name = "phoneNumber")]
        public string PhoneNumber { get; set; }
    }
}
