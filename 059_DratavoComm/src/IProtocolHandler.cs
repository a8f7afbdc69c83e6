using System.IO;

namespace Dratavo.Comm
{
    /// <summary>
    /// Represents a custom protocol handler that can be set by server or client application
    /// </summary>
    public interface IProtocolHandler
    {
        /// <summary>
        /// Called when connection transitions to connected state
        /// </summary>
        /// <param name="connection">connection</param>
        void OnConnected(IConnection connection);

        /// <summary>
        /// Called when connection is closed
        /// </summary>
        /// <param name="connection">connection</param>
        void OnClosed(IConnection connection);

        /// <summary>
        /// Handle the message in custom manner
        /// </summary>
        /// <param name="connection">connection</param>
        /// <param name="stream">Data</param>
        /// <returns>Message was handled</returns>
        bool Process(IConnection connection, Stream stream);
    }
}
