namespace Dratavo.CloudLink.Abstractions.LegacyContracts.SecurityTokens.Requests
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A class that represents a create security token service context request.
    /// </summary>
    [DataContract]
    public class CreateSecurityTokenServiceContextRequest : RoutableRequest
    {
        /// <summary>
        /// Gets or sets the security token service configuration.
        /// </summary>
        [DataMember]
        public SecurityTokenServiceClientConfiguration Configuration { get; set; }
    }
}
