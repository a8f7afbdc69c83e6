using Newtonsoft.Json;
using Dratavo.Identity.Resources.Enums;

namespace Dratavo.Identity.Resources.Model
{
    /// <summary>
    /// The internal JsonConstructor serves deserialization. Other callers must use the public
    /// constructor.
    /// </summary>
    [Serializable]
    public class PrincipleUser
    {
        [JsonConstructor]
        internal PrincipleUser()
        {
        }

        /// <summary>
        /// Initialize the of <see cref="PrincipleUser"/> Class.
        /// </summary>
        public PrincipleUser(int connectionId, UserTypeEnum userType)
        {
            ConnectionId = connectionId;
            UserType = userType;
        }

        /// <summary>
        /// Gets and Sets the user Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets and Sets the company Id
        /// </summary>
        public int CompanyId { get; set; }

        /// <summary>
        /// Gets and Sets the user who creates this record
        /// </summary>
        public int CreatedBy { get; set; }

        /// <summary>
        /// Gets and Sets the type of the user
        /// </summary>
        public UserTypeEnum UserType { get; set; }

        /// <summary>
        /// Gets and Sets the date when the user was created
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Gets and Sets the date when the user was updated
        /// </summary>
        public DateTime? UpdatedDate { get; set; }

        /// <summary>
        /// Gets and Sets the identity provider of user
        /// </summary>
        public int ConnectionId { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public int Status { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; set; }

        /// <summary>
        /// SimRoleIds stays null until assigned.
        /// </summary>
        public int[] SimRoleIds { get; set; }

    }

}
