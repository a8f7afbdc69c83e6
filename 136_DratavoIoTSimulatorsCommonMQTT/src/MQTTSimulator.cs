using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Dratavo.IoT.Simulators.Common.MQTT
{
    /// <summary>
    /// Each value identifies a topic kind passed to GetTopic, which builds the concrete topic
    /// string from it.
    /// </summary>
    public enum TopicEnum
    {
        Connected = 0,
        Request = 1,
        Response = 2,
        Alert = 3,
        Notification = 4,
    }

    /// <summary>
    /// Interface for MQTT simulator.
    /// </summary>
    public interface IMqttSimulator : ISimulator
    {
        /// <summary>
        /// Processes the request message.
        /// </summary>
        /// <param name="payload">The request message as a byte array.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        Task HandleRequestMessage(byte[] payload);

        /// <summary>
        /// Gets the connection state message.
        /// </summary>
        /// <param name="isLwt">Indicates whether the message is a last will and testament message.</param>
        /// <returns>The connection state message.</returns>
        string GetConnectionStateMessage(bool isLwt);

        /// <summary>
        /// Closes the simulator instance.
        /// </summary>
        void Close();

        /// <summary>
        /// Gets the topic based on the specified topic type.
        /// </summary>
        /// <param name="topic">The topic type.</param>
        /// <param name="topicParameters">The topic parameters.</param>
        /// <returns>The topic based on the specified topic type.</returns>
        string GetTopic(TopicEnum topic, string topicParameters);

        /// <summary>
        /// Initializes the MQTT simulator with the specified configuration and handler.
        /// </summary>
        /// <param name="configuration">The MQTT configuration.</param>
        /// <param name="handler">The MQTT handler.</param>
        void Initialize(MQTTConfiguration configuration, MQTTHandler handler);
    }



}
