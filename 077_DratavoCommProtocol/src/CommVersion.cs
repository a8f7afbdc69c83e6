namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Communicator protocol version numbers.
    /// </summary>
    public enum CommVersion
    {
        /// <summary>
        /// Means the version is undefined.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Comm v1 protocol used by DRATAVO V5 and MobiControl 5.0, 6.0, & 8.1
        /// </summary>
        Comm1 = 0xD5,

        /// <summary>
        /// Comm v2 protocol supported in MobiControl 7.x and later
        /// </summary>
        Comm2 = 0xD0,

        /// <summary>
        /// Comm v2 by its signature byte 208 (0xD0).
        /// </summary>
        CommV208 = Comm2
    }
}
