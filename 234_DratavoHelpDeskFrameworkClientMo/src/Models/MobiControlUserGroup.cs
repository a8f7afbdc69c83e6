/*
 * Group entry returned by GetGroupsByUserName, with its kind and whether membership is inherited.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    [DataContractAttribute()]
    [ExcludeFromCodeCoverage]
    public class MobiControlUserGroup
    {
        [DataMemberAttribute(Name="IsInherited")]
        public bool IsInherited{ get; set; }

        /// <summary>
        /// The payload member is Name; it is exposed here as GroupName.
        /// </summary>
        [DataMemberAttribute(Name="Name")]
        public string GroupName { get; set; }

        [DataMemberAttribute(Name="GroupKind")]
        public string GroupKind { get; set; }
    }
}
