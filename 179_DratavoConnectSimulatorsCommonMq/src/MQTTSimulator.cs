/*
 * Defines the kinds of topic a simulated MQTT device uses and what each simulator must do: build
 * topics and connection-state messages, handle request payloads, initialize and close.
 */
namespace Dratavo.Connect.Simulators.Common.Mqtt
{
    public enum TopicEnum
    {
        Connected,
        Request,
        Response,
        Alert,
        Notification,
    }

    public interface IMqttSimulator : ISimulator
    {
        Task HandleRequestMessage(byte[] payload);

        string GetConnectionStateMessage(bool isLwt);

        void Close();

        string GetTopic(TopicEnum topic, string topicParameters);

        void Initialize(MQTTConfiguration configuration, MQTTHandler handler);
    }
    
}
