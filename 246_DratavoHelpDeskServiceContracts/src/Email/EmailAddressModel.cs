namespace Dratavo.HelpDesk.Service.Contracts.Email
{
    using System.Runtime.Serialization;

    /// <summary>
    /// An e-mail address and the display name that goes with it.
    /// </summary>
    [DataContract]
    public class EmailAddressModel
    {
        [DataMember(Name = "address")]
        public string Address { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
