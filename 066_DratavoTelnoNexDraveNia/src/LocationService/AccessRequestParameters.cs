using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.LocationService
{
    /// <summary>
    /// Defines the parameters for finding a device's location with different methods
    /// </summary>
    [DataContract]
    public class AccessRequestParameters
    {
        /// <summary>
        /// Gets or sets the client ip
        /// </summary>
        /// <value>
        /// The client ip.
        /// </value>
        [DataMember]
        public string ClientIp { get; set; }

        /// <summary>
        /// Gets or sets the locate count.
        /// </summary>
        /// <value>
        /// The locate requests count.
        /// </value>
        [DataMember]
        public int LocateCount { get; set; }

        /// <summary>
        /// Gets or sets the track count.
        /// </summary>
        /// <value>
        /// The track requests count.
        /// </value>
        [DataMember]
        public int TrackCount { get; set; }

        /// <summary>
        /// Gets or sets the history count.
        /// </summary>
        /// <value>
        /// The history requests count.
        /// </value>
        [DataMember]
        public int HistoryCount { get; set; }
    }
}
