namespace Dratavo.XTSocket.Ipc.Interfaces
{
    /// <summary>
    /// Generic Deserializer
    /// </summary>
    internal interface IDeserializer
    {
        /// <summary>
        /// Try to deserialize a JSON message into an instance of T.
        /// </summary>
        /// <typeparam name="T">Type of the object to deserialize into.</typeparam>
        /// <param name="jsonMessage">JSON string from receiver/device with message to be deserialized.</param>
        /// <returns>The deserialized instance of <typeparamref name="T"/></returns>
        T Try<T>(string jsonMessage);
    }
}
