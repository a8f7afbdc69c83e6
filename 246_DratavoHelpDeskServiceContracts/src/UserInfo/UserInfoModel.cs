namespace Dratavo.HelpDesk.Service.Contracts.UserInfo
{
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Kind of account a user-info record stands for.
    /// </summary>
    public enum UserInfoType
    {
        /// <summary>
        /// Unknown is the first member and therefore the default. A model whose type is never set
        /// reads as Unknown.
        /// </summary>
        Unknown,
        User,
        ActiveDirectoryUser
    }

    /// <summary>
    /// A user known to the help desk (technician or reporter).
    /// </summary>
    [DataContract]
    public class UserInfoModel
    {
        /// <summary>
        /// The id is nullable, while the client takes plain int ids to get, update, refresh and
        /// delete.
        /// </summary>
        [DataMember(Name = "userInfoId")]
        public int? UserInfoId { get; set; }

        /// <summary>
        /// StringEnumConverter writes the member name, for example "ActiveDirectoryUser". Renaming
        /// a member changes what is sent.
        /// </summary>
        [DataMember(Name = "userType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public UserInfoType UserType { get; set; }

        [DataMember(Name = "userName")]
        public string UserName { get; set; }

        [DataMember(Name = "domain")]
        public string Domain { get; set; }

        [DataMember(Name = "sid")]
        public string Sid { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }

        [DataMember(Name = "firstName")]
        public string FirstName { get; set; }

        [DataMember(Name = "lastName")]
        public string LastName { get; set; }

        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "phoneNumber")]
        public string PhoneNumber { get; set; }
    }
}
