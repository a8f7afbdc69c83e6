namespace Dratavo.IoT.NetStandardCommon.Clusterization
{
    /// <summary>
    /// The enum for the different component modes. The component's logic will take direction
    /// according to the current mode.
    /// </summary>
    /// <remarks>
    /// This enum is stored in the DB for tracking purposes. In case any value might be renumbered in the future,
    /// please preserve the current numbering and append new values to the end of the declaration.
    /// </remarks>
    public enum ComponentClusterMode
    {
        /// <summary>
        /// The default unknown value
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Denotes a mode where a component is ready and waiting for orders from someone
        /// to basically become what they want it to be.
        /// </summary>
        Standby = 1,

        /// <summary>
        /// Denotes that a component has crowned itself as the supreme being in the cluster
        /// </summary>
        Boss = 2,

        /// <summary>
        /// Denotes a mode where the component doesn't know or care about any other components
        /// </summary>
        Standalone = 3
    }
}
