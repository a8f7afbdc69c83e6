/*
 * Result of GetServers: product version and build strings plus two separate lists, one of
 * McDeploymentServer entries and one of McManagementServer entries.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <summary>
    /// Defines MC Server model with its deployment and management servers.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [DataContractAttribute()]
    public class McServersModel
    {
        /// <summary>
        /// Version and build are kept as separate strings; nothing here parses or compares them.
        /// </summary>
        [DataMemberAttribute()]
        public string ProductVersion { get; set; }

        [DataMemberAttribute()]
        public string ProductVersionBuild { get; set; }

        [DataMemberAttribute()]
        public IEnumerable<McDeploymentServer> DeploymentServers { get; set; }

        [DataMemberAttribute()]
        public IEnumerable<McManagementServer> ManagementServers { get; set; }
    }
}
