/*
 * Records one installed product ID together with an integer version number.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class ProductInstallation
    {
        [DataMember]
        public string ProductId { get; set; }

        [DataMember]
        public int VersionNumber { get; set; }
    }
}
