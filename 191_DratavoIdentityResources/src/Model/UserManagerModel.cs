namespace Dratavo.Identity.Resources.Model
{
    /// <summary>
    /// User Manager Model
    /// </summary>
    public class UserManagerModel
    {
        /// <summary>
        /// Gets and Sets the FirstName
        /// </summary>
        public string? FirstName { get; set; }

        /// <summary>
        /// Gets and Sets the LastName
        /// </summary>
        public string? LastName { get; set; }

        /// <summary>
        /// Gets and Sets the email
        /// </summary>
        public string? Email { get; set; }

        /// <summary>
        /// Gets and Sets the unique object id
        /// </summary>
        public string? ObjectId { get; set; }

        /// <summary>
        /// Gets and Sets the username
        /// </summary>
        public string? UserName { get; set; }

        /// <summary>
        /// Gets and Sets the distinguished name
        /// </summary>
        public string? Dn { get; set; }
    }
}
