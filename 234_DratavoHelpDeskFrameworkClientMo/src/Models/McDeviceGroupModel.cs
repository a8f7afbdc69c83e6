using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <summary>
    /// Object contains device group data
    /// </summary>
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class McDeviceGroupModel
    {
        /// <summary>
        /// The Name of the Device Group
        /// </summary>
        [DataMember(Name = "Name")]
        public string Name { get; set; }
        /// <summary>
        /// The Path of the Device Group
        /// </summary>
        [DataMember(Name = "Path")]
        public string Path { get; set; }
        /// <summary>
        /// The Icon of the Device Group
        /// </summary>
        [DataMember(Name = "Icon")]
        public string Icon { get; set; }
        /// <summary>
        /// The Kind of Device Group
        /// </summary>
        [DataMember(Name = "Kind")]
        public string Kind { get; set; }
        /// <summary>
        /// The Reference ID of the Device Group
        /// </summary>
        [DataMember(Name = "ReferenceId")]
        public string ReferenceId { get; set; }
    }
}
