using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Owin.Security;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Messaging.Configuration;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Framework.Security.Formats;
using Dratavo.HelpDesk.Framework.Security.Models;

namespace Dratavo.HelpDesk.Framework.Messaging
{
	/// <summary>
	/// Messaging API messenger that sends and receives messages over the network using HTTP.
	/// </summary>
	public class RestMessenger : IRestMessenger
	{
		private const int DefaultTokenTimeoutInSeconds = 60;

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(RestMessenger));
		private readonly ConcurrentDictionary<string, ConcurrentBag<MessageSubscription>> _incomingMessageSubscribers = new ConcurrentDictionary<string, ConcurrentBag<MessageSubscription>>();

		/// <summary>
		/// Initializes a new instance of the <see cref="RestMessenger"/> class with the provided messaging configuration and channels.
		/// </summary>
		/// <param name="oauthAudience"> Audience.</param>
		/// <param name="messagingConfig">The application configuration.</param>
		/// <param name="recipients">Channels to messaging.</param>
		/// <exception cref="System.ArgumentNullException">Thrown if the <paramref name="messagingConfig"/> is null.</exception>
		public RestMessenger(JwtAudience oauthAudience, MessagingConfigSection messagingConfig, IDictionary<string, IEnumerable<IRestApiConnection>> recipients)
		{
			// Only the configuration is checked here. OAuthAudience is not checked, yet
			// SendMessage dereferences it on every attempt.
			if (messagingConfig is null)
			{
				throw new ArgumentNullException(nameof(messagingConfig));
			}

			OAuthAudience = oauthAudience;

			// Configure the messaging options.
			RestMessengerConfigElement messengerConfig = messagingConfig.RestMessenger;
			TokenTimeoutInSeconds = messengerConfig.TokenTimeoutInSeconds;

			InitialRetryDelayInSeconds = messengerConfig.InitialRetryDelayInSeconds;
			// Delays below 2 seconds are raised to 2, because a base of 1 or less would make the
			// power-based backoff stay flat or shrink.
			if (InitialRetryDelayInSeconds < 2)
			{
				Log.WarnFormat("Initial retry delay ({0}) was adjusted to 2 seconds.", messengerConfig.InitialRetryDelayInSeconds);
				InitialRetryDelayInSeconds = 2;
			}

			MaxRetries = messengerConfig.MaxRetries;
			// A negative retry count is clamped to 0, which still leaves the single first attempt.
			if (MaxRetries < 0)
			{
				Log.WarnFormat("Max retries ({0}) was adjusted to 0.", messengerConfig.MaxRetries);
				MaxRetries = 0;
			}

			Recipients = recipients;
			// When recipients are passed in, configuration is ignored entirely. Recipients are
			// read from config only when none are supplied.
			if (Recipients is null)
			{
				Recipients = new Dictionary<string, IEnumerable<IRestApiConnection>>();
				
				// Configure the messages and their respective recipients.
				InitRecipientsFromConfiguration(messagingConfig);
			}
		}

		/// <summary>
		/// Gets the length of time in seconds to delay after the first failed attempt before retrying message delivery.
		/// </summary>
		public int InitialRetryDelayInSeconds { get; private set; }

		/// <summary>
		/// Gets maximum number of times to retry after the initial attempt at message delivery.
		/// </summary>
		public int MaxRetries { get; private set; }

		/// <summary>
		/// Duration of token effectiveness.
		/// </summary>
		private int? TokenTimeoutInSeconds { get; set; }

		private JwtAudience OAuthAudience { get; set; }

		/// <summary>
		/// Gets the target recipients for a given message.
		/// </summary>
		private IDictionary<string, IEnumerable<IRestApiConnection>> Recipients { get; set; }

		/// <inheritdoc />
		public IMessengerQueue CreateQueue(IMessengerQueue parentQueue)
		{
			// A parent of any other IMessengerQueue type becomes null, so this queue behaves as a
			// root queue and sends on Flush.
			var parent = parentQueue as RestMessengerQueue;
			return new RestMessengerQueue(this, parent);
		}

		/// <inheritdoc />
		public async Task<ResponseStatus> Publish<T>(string name, T content)
			where T : new()
		{
			Log.TraceBegin();

			if (string.IsNullOrWhiteSpace(name))
			{
				throw name is null
						  ? new ArgumentNullException(nameof(name))
						  : new ArgumentException("Message Name must be non-null and other than pure whitespace");
			}

			if (content is null)
			{
				throw new ArgumentNullException(nameof(content));
			}

			var messageStatus = ResponseStatus.NotRead;
			if (Recipients.ContainsKey(name))
			{
				var message = new Message<T>(name, content);
				Log.DebugFormat("Created message {0} {1}", message.Name, message.Id);

				var tasks = new List<Task<ResponseStatus>>();

				foreach (var recipient in Recipients[name])
				{
					Log.InfoFormat("Sending message '{0}' to '{1}'", message.Name, recipient.RestApiConfig.Name);
					tasks.Add(SendMessage(recipient, message));
				}

				// All sends start before any is awaited, so the recipients are contacted
				// concurrently. The result is the highest status returned, which relies on
				// ResponseStatus being ordered by severity.
				foreach (var task in tasks)
				{
					var sendResult = await task;
					if (sendResult > messageStatus)
					{
						messageStatus = sendResult;
					}
				}
			}
			else
			{
				Log.InfoFormat("No recipients for message {0}", name);
			}

			Log.TraceEnd();
			return messageStatus;
		}

		/// <inheritdoc />
		public void Subscribe<T>(string messageName, Func<IMessage<T>, ResponseStatus> messageHandler)
			where T : new()
		{
			Log.TraceBegin();

			if (string.IsNullOrWhiteSpace(messageName))
			{
				throw messageName is null
						  ? new ArgumentNullException(nameof(messageName))
						  : new ArgumentException("Message Name must be non-empty and other than pure whitespace");
			}

			if (messageHandler is null)
			{
				throw new ArgumentNullException(nameof(messageHandler));
			}

			var listeners = _incomingMessageSubscribers.GetOrAdd(messageName, new ConcurrentBag<MessageSubscription>());

			// Convert from a typed handler to an abstract message handler.
			Func<IMessage, ResponseStatus> handler = (IMessage message) => messageHandler((IMessage<T>) message);

			listeners.Add(new MessageSubscription(handler, typeof(T)));
			Log.DebugFormat("Added handler for message {0}", messageName);
			Log.TraceEnd();
		}

		/// <summary>
		/// Determines whether any recipients are listening for a given message name.
		/// </summary>
		/// <param name="messageName">The name of the message.</param>
		/// <returns>True if recipients were found; otherwise false.</returns>
		public bool HasRecipients(string messageName)
		{
			return Recipients.ContainsKey(messageName);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public JsonMessageResponse HandleMessage(JsonMessage message)
		{
			Log.TraceBegin();

			if (message is null)
			{
				throw new ArgumentNullException(nameof(message));
			}

			var response = new JsonMessageResponse();
			// Every subscriber for the name is invoked, and the response carries the highest
			// status among them. With no subscribers the response keeps its default status.
			if (_incomingMessageSubscribers.ContainsKey(message.Name))
			{
				foreach (var subscription in _incomingMessageSubscribers[message.Name])
				{
					// Convert the message by making a new message.
					Type constructedType = typeof(Message<>).MakeGenericType(subscription.MessageContentType);
					// This relies on Message<T> having a constructor that accepts a JsonMessage;
					// otherwise Activator throws.
					var typedMessage = Activator.CreateInstance(constructedType, message) as IMessage;

					Log.InfoFormat("Invoking handler for message: {0} - {1}", message.Name, message.Id);
					var result = subscription.Handler(typedMessage);

					// Set the response message to be the most severe message in the set of handlers.
					if (result > response.Status)
					{
						response.Status = result;
					}
				}
			}
			else
			{
				Log.WarnFormat("No subscribers for {0} message {1}", message.Name, message.Id);
			}

			Log.TraceEnd();
			return response;
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// Encapsulates delivery of a given message to the specified recipient.
		/// </summary>
		/// <param name="recipient">The recipient API to message.</param>
		/// <param name="message">The message to send.</param>
		/// <returns>An integer representing the message's Response Status.</returns>
		private async Task<ResponseStatus> SendMessage(IRestApiConnection recipient, IMessage message)
		{
			Log.TraceBegin();

			Log.InfoFormat("Sending message {0} to {1}", message.Id, recipient.RestApiConfig.BaseUri);

			var responseStatus = ResponseStatus.NotRead;

			// The loop makes one first attempt plus MaxRetries retries. With MaxRetries at 0 it
			// sends exactly once and never waits.
			for (int tryCount = 0, maxTries = 1 + MaxRetries; tryCount < maxTries; tryCount++)
			{
				if (tryCount > 0)
				{
					// Retry delays grow as powers of the initial delay rather than multiples of
					// it, so with the default of 5 seconds the waits are 5, 25, 125, 625 and 3125
					// seconds. The clamp to at least 2 keeps the base above 1, so the delay always
					// grows.
					double delayInSeconds = Math.Pow(InitialRetryDelayInSeconds, tryCount);
					Log.DebugFormat("Delaying for {0} seconds before retrying message delivery", delayInSeconds);
					// The cast truncates any fractional milliseconds. Values past the int range are
					// capped at the largest delay Task.Delay accepts.
					await Task.Delay((int) Math.Min(delayInSeconds * 1000, int.MaxValue));

					Log.Debug("Retrying message delivery");
				}

				// A new token is built on every attempt, so a retry that comes after a long delay
				// still carries an unexpired token.
				var identity = new ClaimsIdentity("JWT");
				identity.AddClaim(new Claim("Service", "Messaging"));

				var properties = new AuthenticationProperties
				{
					ExpiresUtc = new DateTimeOffset(DateTime.UtcNow.Add(TimeSpan.FromSeconds(TokenTimeoutInSeconds ?? DefaultTokenTimeoutInSeconds))),
					IssuedUtc = new DateTimeOffset(DateTime.Now)
				};

				// Converting 'ClientId' to 'audience' and saving it to the ticket
				properties.Dictionary.Add("audience", OAuthAudience.ClientId);

				var ticket = new AuthenticationTicket(identity, properties);

				var customJwtFormat = new CustomJwtFormat(OAuthAudience);
				var accessTokenKey = customJwtFormat.Protect(ticket);
				recipient.ApplyToken(accessTokenKey);

				var uploadMessage  = new JsonMessage(message);

				var response = await recipient.HttpPostJsonAsync("Receive", uploadMessage, null, new string[0]);
				if (response.IsSuccessStatusCode)
				{
					// Blocking on Result inside an async method waits synchronously for the body
					// to be read. Only a success response is parsed into a status.
					var responseMessage = response.Content.ReadAsAsync<JsonMessageResponse>().Result;
					responseStatus = responseMessage.Status;
					break;
				}

				// A forbidden response ends the loop with no further retries and leaves the status
				// at NotRead. Any other failure status is logged and retried until the attempts
				// run out.
				if (response.StatusCode == HttpStatusCode.Forbidden)
				{
					Log.Error("Request was forbidden");
					break;
				}

				Log.ErrorFormat("Received an HTTP Status Code of {0}", response.StatusCode);
			}

			Log.TraceEnd();
			return responseStatus;
		}

		/// <summary>
		/// Initializes the internal messaging configuration from .config settings.
		/// </summary>
		/// <param name="configuration">The configuration.</param>
		private void InitRecipientsFromConfiguration(MessagingConfigSection configuration)
		{
			// All of the messages are added to the messaging subsystem.
			foreach (RestMessageConfigElement messageConfiguration in configuration.RestMessenger.Messages)
			{
				// Messages with no recipients are skipped, so HasRecipients and Publish treat
				// those names as unknown.
				if (!messageConfiguration.Recipients.IsNullOrEmpty())
				{
					// For a given message - determine all of the recipients from their API configuration.
					var messageRecipients = messageConfiguration.Recipients.Select(
						config =>
						{
							// Build up the Receive Endpoint collection.
							// NOTE: This is the end point that will be called when a message is delivered to the recipient.
							var endPointConfigItems = new List<IEndPointConfig>()
							{
								new EndPointConfigElement { Name = "Receive", Path = "Messaging/Receive" }
							};

							var serviceConfig = new RestApiConfigModel
							{
								Name = config.Name,
								BaseUri = config.BaseUri,
								CertificatePath = config.CertificatePath,
								CertificateSerialNumber = config.CertificateSerialNumber,
								ApiEndPoints = endPointConfigItems,
								IsUntrustedCertificate = config.IsUntrustedCertificate,
								PortNumber = config.PortNumber
							};

							return new RestApiConnection(serviceConfig);
						});

					// ToList materializes the connections once here, so each recipient gets a
					// single shared connection rather than a new one on every enumeration.
					Recipients.Add(messageConfiguration.Name, messageRecipients.ToList());
				}
			}
		}

		/// <summary>
		/// Represents a subscription to a message.
		/// </summary>
		private class MessageSubscription
		{
			public MessageSubscription(Func<IMessage, ResponseStatus> handler, Type messageContentType)
			{
				Handler = handler;
				MessageContentType = messageContentType;
			}

			/// <summary>
			/// Gets the message subscription's handler which returns its message status.
			/// </summary>
			public Func<IMessage, ResponseStatus> Handler { get; private set; }

			/// <summary>
			/// Gets the message subscription's content type so that the message content can be cast back to its native type.
			/// </summary>
			public Type MessageContentType { get; private set; }
		}
	}
}
