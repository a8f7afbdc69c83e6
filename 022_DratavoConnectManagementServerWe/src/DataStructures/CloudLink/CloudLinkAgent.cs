using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.CloudLink
{
    /// <summary>
    /// Represents a CloudLink Agent registered in the system.
    /// </summary>
    public class CloudLinkAgent : IDatabaseEntity
    {
        /// <summary>
        /// Gets or sets the unique identifier of the CloudLink Agent.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the CloudLink Agent.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the associated API client.
        /// </summary>
        public int ApiClientId { get; set; }

        /// <summary>
        /// Gets or sets the unique CloudLink Agent identifier.
        /// </summary>
        public string ClaId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the CloudLink Agent is active.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets the associated API client entity.
        /// </summary>
        [JsonIgnore]
        public virtual ApiClient ApiClient { get; set; }

        /// <summary>
        /// Gets or sets the collection of certificates associated with the agent.
        /// </summary>
        [JsonIgnore]
        public virtual IEnumerable<CloudLinkAgentCertificate> Certificates { get; set; }
    }
}
