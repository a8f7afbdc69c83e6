namespace Dratavo.CloudLink.Abstractions.LegacyContracts.CmxServices.Requests
{
    /// <summary>
    /// Represents the request for CmxRequest.
    /// </summary>
    public class CmxRequest
    {
        /// <summary>
        /// Gets or sets the relative path.
        /// </summary>
        /// <value>
        /// The relative path.
        /// </value>
        public string RelativePath { get; set; }

        /// <summary>
        /// Gets or sets the token.
        /// </summary>
        /// <value>
        /// The token.
        /// </value>
        public string CmxToken { get; set; }
    }
}
