using Dratavo.Comm;

namespace Dratavo.IoT.TransactionEngine.MessageHandlers
{
    /// <summary>
    /// Interface for the Protocol Adapter handler
    /// </summary>
    internal interface IPAHandler
    {
        bool Connected { get; }

        string Id { get; }

        /// <summary>
        /// Sent as the IP address in disconnect notifications to the management server.
        /// </summary>
        string PaIp { get; }

        string PaType { get; }

        string Version { get; }
    }
}
