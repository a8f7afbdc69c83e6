using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <summary>
    /// Object represent the content attribute in a <see cref="McPackageModel"/>
    /// </summary>
    [DataContract]
    public class McContentModel
    {
        /// <summary>
        /// The name of the file
        /// </summary>
        [DataMember(Name = "Name")]
        public string Name { get; set; }
        /// <summary>
        /// The extension of the file
        /// </summary>
        [DataMember(Name = "Extension")]
        public string Extension { get; set; }
        /// <summary>
        /// The size of the file
        /// </summary>
        [DataMember(Name = "Size")]
        public string Size { get; set; }
        /// <summary>
        /// The version of the file
        /// </summary>
        [DataMember(Name = "Version")]
        public string Version { get; set; }
        /// <summary>
        /// The status of the file
        /// </summary>
        [DataMember(Name = "Status")]
        public string Status { get; set; }
    }
}
