namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Carries the old and new passwords as plain strings in the data contract.
    /// </summary>
    [DataContract]
    public class ChangePasswordRequest : RoutableRequest
    {
        /// <summary>
        /// The username
        /// </summary>
        [DataMember]
        public string UserName { get; set; }


        /// <summary>
        /// The old password
        /// </summary>
        [DataMember]
        public string OldPassword { get; set; }

        /// <summary>
        /// The new password
        /// </summary>
        [DataMember]
        public string NewPassword { get; set; }
    }
}
