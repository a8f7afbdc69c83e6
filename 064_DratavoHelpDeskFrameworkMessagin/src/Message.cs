using System;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

namespace Dratavo.HelpDesk.Framework.Messaging
{
	/// <summary>
	/// A message with typed content.
	/// </summary>
	public class Message<T> : IMessage<T>
	{
		/// <summary>
		/// A new message with a new id.
		/// </summary>
		public Message(string name, T content)
		{
			Id = Guid.NewGuid();
			Name = name;
			TypedContent = content;
			TimeStamp = DateTime.UtcNow;
		}

		/// <summary>
		/// A received message, its JSON content read as <typeparamref name="T"/>.
		/// </summary>
		public Message(JsonMessage message)
		{
			if (message is null)
			{
				throw new ArgumentNullException(nameof(message));
			}

			Id = message.Id;
			Name = message.Name;
			TimeStamp = message.TimeStamp;
			TypedContent = message.Content is null ? default(T) : message.Content.ToObject<T>();
		}

		public Guid Id { get; private set; }

		public string Name { get; private set; }

		public object Content => TypedContent;

		public T TypedContent { get; private set; }

		public DateTime TimeStamp { get; private set; }
	}

	/// <summary>
	/// A message as it travels between services: its content as JSON.
	/// </summary>
	[DataContract]
	public class JsonMessage
	{
		public JsonMessage()
		{
		}

		public JsonMessage(IMessage message)
		{
			if (message is null)
			{
				throw new ArgumentNullException(nameof(message));
			}

			Id = message.Id;
			Name = message.Name;
			TimeStamp = message.TimeStamp;
			Content = message.Content is null ? null : JToken.FromObject(message.Content);
		}

		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public JToken Content { get; set; }

		[DataMember]
		public DateTime TimeStamp { get; set; }
	}

	/// <summary>
	/// The recipient's answer to a message.
	/// </summary>
	[DataContract]
	public class JsonMessageResponse
	{
		[DataMember]
		public ResponseStatus Status { get; set; }
	}
}
