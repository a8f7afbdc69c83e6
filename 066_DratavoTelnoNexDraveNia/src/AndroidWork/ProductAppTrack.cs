/*
 * Pairs a track ID with its alias; both are plain strings.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class ProductAppTrack
    {
        [DataMember]
        public string TrackId { get; set; }

        [DataMember]
        public string TrackAlias { get; set; }
    }
}
