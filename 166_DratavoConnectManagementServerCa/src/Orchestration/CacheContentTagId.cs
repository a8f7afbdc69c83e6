namespace Dratavo.Connect.ManagementServer.Cache.Orchestration
{
    /// <summary>
    /// Tags that select one accumulated result set in ICachesSyncResults.
    /// </summary>
    public enum CacheContentTagId
    {
        /// <summary>
        /// To be able to differentiate between unset default value and possible set values
        /// </summary>
        Unknown,
        /// <summary>
        /// Devices changed in the current sync cycle.
        /// </summary>
        ModifiedDevices,
        /// <summary>
        /// Devices changed by a user action in the current cycle.
        /// </summary>
        UserModifiedDevices,
        ModifiedGroups,
    }
}
