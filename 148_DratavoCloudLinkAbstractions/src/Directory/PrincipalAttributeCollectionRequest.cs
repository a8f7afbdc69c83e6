using System.Collections.Generic;

namespace Dratavo.CloudLink.Abstractions.Directory
{
    /// <summary>
    /// Search request for directory principal.
    /// </summary>
    public sealed class PrincipalAttributeCollectionRequest
    {
        /// <summary>
        /// Directory token.
        /// </summary>
        public string DirectoryToken { get; set; }

        /// <summary>
        /// List of Search Criteria.
        /// </summary>
        public List<string> SearchCriteria { get; set; }

        /// <summary>
        /// Principal username. Applicable only for SCCM directory type.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Principal password. Applicable only for SCCM directory type.
        /// </summary>
        public string Password { get; set; }
    }
}
