namespace Dratavo.Connect.ManagementServer.Services.ActivityTracking
{
    public class ActivityCacheContainer
    {
        /// <summary>
        /// Always Unicue GUID
        /// </summary>
        public Guid ActivityId
        {
            get;
        }

        /// <summary>
        /// Activity could be targeted to more than 1 device
        /// this counter is increased per device (at least for now)
        /// </summary>
        private int idCounter = 0;
        /// <summary>
        /// Interlocked keeps ids unique across threads; the first call returns 1, then 2, 3 and so
        /// on.
        /// </summary>
        public int NextId => Interlocked.Increment(ref idCounter);

        public DateTimeOffset CreatedAt
        {
            get;
        }

        public ActivityCacheContainer()
        {
            ActivityId = Guid.NewGuid();
            CreatedAt = DateTimeOffset.UtcNow;
        }


    }
}
