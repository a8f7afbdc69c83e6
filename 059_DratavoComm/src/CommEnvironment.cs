namespace Dratavo.Comm
{
    /// <summary>
    /// What the connections of one client side share: configuration, connection numbering and
    /// receive buffers.
    /// </summary>
    public class CommEnvironment
    {
        /// <summary>
        /// Largest message payload accepted from the network, in bytes.
        /// </summary>
        public static int MaxInputDataLength { get; set; } = 64 * 1024 * 1024;

        public ConnectionConfiguration Configuration { get; } = new ConnectionConfiguration();

        public ConnectionIdManager ConnectionIdManager { get; } = new ConnectionIdManager();

        public IBufferManager BufferManager { get; } = SohBufferManager.Instance;

        /// <summary>
        /// Starts a new period of network statistics.
        /// </summary>
        public void Setup()
        {
            Configuration.NetworkStats.Reset();
            Log.Event("CommEnvironment: setup");
        }

        /// <summary>
        /// Logs the network statistics and drops the pooled receive buffers.
        /// </summary>
        public void Cleanup()
        {
            if (Configuration.NetworkStats.Enabled)
            {
                Log.Event($"CommEnvironment: sent {Configuration.NetworkStats.BytesSent} bytes, received {Configuration.NetworkStats.BytesReceived} bytes");
            }
            BufferManager.Clear();
        }
    }
}
