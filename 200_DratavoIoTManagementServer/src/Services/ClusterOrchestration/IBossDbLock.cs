namespace Dratavo.IoT.ManagementServer.Services.ClusterOrchestration
{
    /// <summary>
    /// Interface presenting DB level lock. The only way to deprive boss of it is restart the database itself.
    /// Because of this we consider it to be stronger lock that boss itself.
    /// </summary>
    public interface IBossDbLock
    {
        /// <summary>
        /// Once the lock is released or lost this turns false, and the holder should not act as
        /// boss after that.
        /// </summary>
        bool Locked { get; }
        /// <summary>
        /// Gives up the database level lock so another component can acquire it.
        /// </summary>
        void Release();
    }
}
