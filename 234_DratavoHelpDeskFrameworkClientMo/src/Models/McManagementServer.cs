/*
 * Data contract for one management server entry, listed inside McServersModel; each property is a
 * serialized data member under its own name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <summary>
    /// Defines Management server model
    /// </summary>
    [DataContractAttribute()]
    public class McManagementServer
    {
        [DataMemberAttribute()]
        public string Fqdn { get; set; }

        [DataMemberAttribute()]
        public int PortNumber { get; set; }

        /// <summary>
        /// Typed as object, so callers must check its runtime type before using it.
        /// </summary>
        [DataMemberAttribute()]
        public object Description { get; set; }

        [DataMemberAttribute()]
        public DateTime StatusTime { get; set; }

        [DataMemberAttribute()]
        public string MacAddress { get; set; }

        [DataMemberAttribute()]
        public string ValraNixServerUrlOverride { get; set; }

        [DataMemberAttribute()]
        public int TotalConsoleUsers { get; set; }

        [DataMemberAttribute()]
        public string Name { get; set; }

        /// <summary>
        /// Status arrives as text and is not mapped to McServerStatus by this class.
        /// </summary>
        [DataMemberAttribute()]
        public string Status { get; set; }
    }
}
