namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    /// <summary>
    /// Action scheduling resource load tracker which is doing nothing.
    /// </summary>
    internal class DummyResourceLoadTracker : IResourceLoadTracker
    {
        /// <inheritdoc/>
        public int ReleaseCapacityFor(ActionSchedulingResourceIds resourceId, int releasedCapacity)
        {
            // Reports zero for any resource and released amount. The released value is ignored.
            return 0;
        }
    }
}
