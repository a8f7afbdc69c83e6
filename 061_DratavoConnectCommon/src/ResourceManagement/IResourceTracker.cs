namespace Dratavo.Connect.Common.ResourceManagement
{
    /// <summary>
    /// Singleton! Add it to DI container with singleton otherwise code will not work!
    /// </summary>
    public interface IResourceTracker
    {
        /// <summary>
        /// ChangeResource adds a signed delta; SetResource replaces the value with an absolute one.
        /// </summary>
        public void ChangeResource(ResourceTypeIds id, long delta );
        public void SetResource(ResourceTypeIds id, long value );
    }
}
