/*
 * Display style contracts: each file carries raw content bytes with its own string version.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.Honeywell
{
    [DataContract]
    public class DisplayStyleFile
    {
        [DataMember]
        public byte[] Content { get; set; }

        [DataMember]
        public string Version { get; set; }
    }

    [DataContract]
    public class DisplayStylesPackage
    {
        [DataMember]
        public DisplayStyleFile DeviceManagerStyle { get; set; }

        [DataMember]
        public DisplayStyleFile ScannerStyle { get; set; }

        [DataMember]
        public DisplayStyleFile HubStyle { get; set; }

        /// <summary>
        /// The package's integer version is separate from the string versions of its three files.
        /// </summary>
        [DataMember]
        public int Version { get; set; }
    }
}
