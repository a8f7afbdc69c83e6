namespace Dratavo.HelpDesk.Service.Contracts.Email
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A recipient of an e-mail: the address, how it is addressed and, once known, the recipient's user id.
    /// </summary>
    [DataContract]
    public class RecipientEmailAddressModel : EmailAddressModel
    {
        [DataMember(Name = "userInfoId")]
        public int? UserInfoId { get; set; }

        [DataMember(Name = "recipientType")]
        public RecipientType RecipientType { get; set; }
    }
}
