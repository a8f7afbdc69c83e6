namespace Dratavo.IoT.TransactionEngine.Connections
{
    /// <summary>
    /// Session-less message interface
    /// </summary>
    internal interface IProtocolAdapterServer
    {
        /// <summary>
        /// Sends a message to client
        /// </summary>
        /// <param name="stackId">client id</param>
        /// <param name="data">message data</param>
        /// <returns>if successfully sent</returns>
        bool SendMessage(string stackId, string data);

        /// <summary>
        /// Disconnect given client
        /// </summary>
        /// <param name="clientId"></param>
        void DisconnectClient(string clientId);
    }
}
