/*
 * One event record from an event response, with detail text and a message; Success and Failure are
 * independent booleans, and nothing here keeps them opposite.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    [DataContractAttribute()]
    [ExcludeFromCodeCoverage]
    public class MobiControlEvent
    {
        /// <summary>
        /// Reads the member named __type, so the payload's type marker is kept as text.
        /// </summary>
        [DataMemberAttribute(Name="__type")]
        public string EventType { get; set; }

        [DataMemberAttribute(Name="Detail")]
        public string Detail { get; set; }

        [DataMemberAttribute(Name = "Failure")]
        public bool Failure { get; set; }

        [DataMemberAttribute(Name = "Message")]
        public string Message{ get; set; }

        [DataMemberAttribute(Name = "Success")]
        public bool Success { get; set; }
    }
}
