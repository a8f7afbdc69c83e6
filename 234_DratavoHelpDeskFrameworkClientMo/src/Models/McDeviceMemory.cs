/*
 * Carries a device's memory and storage figures as nullable longs, so a figure missing from the
 * data contract stays null rather than becoming zero. Each Available figure pairs with a Total
 * figure of the same kind.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <summary>
    /// The Memory information of a DRATAVO Mobicontrol Device
    /// </summary>
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class McDeviceMemory
    {
        /// <summary>
        /// Compare this with TotalExternalStorage only when both values are non-null.
        /// </summary>
        [DataMember]
        public long? AvailableExternalStorage { get; set; }
        [DataMember]
        public long? AvailableMemory { get; set; }
        [DataMember]
        public long? AvailableSDCardStorage { get; set; }
        [DataMember]
        public long? AvailableStorage { get; set; }
        [DataMember]
        public long? TotalExternalStorage { get; set; }
        [DataMember]
        public long? TotalMemory { get; set; }
        [DataMember]
        public long? TotalSDCardStorage { get; set; }
        [DataMember]
        public long? TotalStorage { get; set; }
    }
}
