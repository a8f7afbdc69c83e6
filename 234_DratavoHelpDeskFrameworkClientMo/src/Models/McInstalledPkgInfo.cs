using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <summary>
    /// Package information required by <see cref="IMcContentManagementService"/> package operations
    /// </summary>
    [DataContract]
    public class McInstalledPkgInfo
    {
        /// <summary>
        /// The Package reference ID
        /// </summary>
        [DataMember]
        public string ReferenceId { get; set; }
        /// <summary>
        /// The Package Device Family
        /// </summary>
        [DataMember]
        public string DeviceFamily { get; set; }
    }
}
