using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.HelpDesk.Framework.Messaging
{
	/// <summary>
	/// Supports queueing messages so that messages can be sent more efficiently.
	/// </summary>
	public class RestMessengerQueue : IMessengerQueue
	{
		/// <summary>
		/// Queue&lt;T&gt; is not synchronized, so a queue instance must be used from one thread at
		/// a time.
		/// </summary>
		private readonly Queue<Func<Task<ResponseStatus>>> _queue = new Queue<Func<Task<ResponseStatus>>>();

		/// <summary>
		/// Initializes a new instance of the <see cref="RestMessengerQueue"/> class.
		/// </summary>
		/// <param name="messenger">The messenger for sending and receiving messages between applications.</param>
		/// <param name="parent">An optional reference to the parent messaging queue.</param>
		public RestMessengerQueue(IRestMessenger messenger, RestMessengerQueue parent)
		{
			Messenger = messenger;
			ParentQueue = parent;
		}

		/// <summary>
		/// Gets or sets the <see cref="IRestMessenger"/>.
		/// </summary>
		private IRestMessenger Messenger { get; set; }

		/// <summary>
		/// Gets or sets an optional reference to the parent queue.
		/// </summary>
		private RestMessengerQueue ParentQueue { get; set; }

		/// <inheritdoc />
		public void Publish<T>(string name, T content)
			where T : new()
		{
			_queue.Enqueue(
				async () => await Messenger.Publish(name, content));
		}

		/// <inheritdoc />
		public async Task<ResponseStatus> Flush()
		{
			var status = ResponseStatus.NotRead;

			// Child queues send nothing. They move their pending sends into the parent, in order,
			// and return NotRead; only a root queue awaits the sends one after another and returns
			// the highest status.
			while (_queue.Count > 0)
			{
				var publishFunc = _queue.Dequeue();
				if (ParentQueue is null)
				{
					var publishStatus = await publishFunc();
					if (publishStatus > status)
					{
						status = publishStatus;
					}
				}
				else
				{
					ParentQueue._queue.Enqueue(publishFunc);
				}
			}

			return status;
		}
	}
}
