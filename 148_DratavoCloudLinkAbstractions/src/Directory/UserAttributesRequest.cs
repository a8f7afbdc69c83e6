namespace Dratavo.CloudLink.Abstractions.Directory
{
    /// <summary>
    /// Directory search request for user instance.
    /// </summary>
    public sealed class UserAttributesRequest
    {
        /// <summary>
        /// Directory token.
        /// </summary>
        public string DirectoryToken { get; set; }

        /// <summary>
        /// Search Criteria.
        /// </summary>
        public string SearchCriteria { get; set; }

        /// <summary>
        /// User name. Applicable only for SCCM directory type.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// User password. Applicable only for SCCM directory type.
        /// </summary>
        public string Password { get; set; }
    }
}
