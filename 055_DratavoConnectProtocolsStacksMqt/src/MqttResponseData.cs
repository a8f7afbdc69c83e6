using System.Linq;


namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities
{
    /// <summary>
    /// Struct representing the important data from Mqtt Response.
    /// </summary>
    public record struct MqttResponseData
    {
        /// <summary>
        /// Defines obtaining and setting for <see cref="MqttResponseData"/> Topic
        /// </summary>
        public string Topic {readonly get; set; }

        /// <summary>
        /// Defines obtaining and setting for <see cref="MqttResponseData"/> Message
        /// </summary>
        public byte[] Message {readonly get; set; }

        /// <summary>
        /// Defines obtaining and setting for <see cref="MqttResponseData"/> Retain Message header value
        /// </summary>
        public bool IsRetainedMessage { readonly get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MqttResponseData"/> struct with the given values.
        /// </summary>
        public MqttResponseData(string Topic, byte[] Message, bool IsRetainedMessage)
        {
            // The parameters share the property names, so "this." is required; without it each
            // parameter would be assigned to itself and the properties would stay default.
            this.Topic = Topic;
            // The array reference is stored as given, and equality compares it by reference rather
            // than by contents.
            this.Message = Message;
            this.IsRetainedMessage = IsRetainedMessage;
        }

        /// <summary>
        /// Deconstructs the <see cref="MqttResponseData"/> into its values.
        /// </summary>
        public readonly void Deconstruct(out string Topic, out byte[] Message, out bool IsRetainedMessage)
        {
            // Out order matches the constructor, so "var (t, m, r) = data" round-trips.
            Topic = this.Topic;
            Message = this.Message;
            IsRetainedMessage = this.IsRetainedMessage;
        }
    }
}
