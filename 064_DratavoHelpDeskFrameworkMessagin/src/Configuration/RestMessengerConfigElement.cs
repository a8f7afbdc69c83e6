using System.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.HelpDesk.Framework.Messaging.Configuration
{
	/// <summary>
	/// Configuration for http messaging.
	/// </summary>
	[ExcludeFromCodeCoverage]
	public class RestMessengerConfigElement : ConfigurationElement, IMessageRetryConfig
	{
		/// <summary>
		/// Gets or sets the amount of time in seconds the token will be available for.
		/// </summary>
		[ConfigurationProperty("tokenTimeoutInSeconds", DefaultValue = 60)]
		public int TokenTimeoutInSeconds
		{
			get
			{
				return (int) this["tokenTimeoutInSeconds"];
			}

			set
			{
				this["tokenTimeoutInSeconds"] = value;
			}
		}

		/// <inheritdoc />
		[ConfigurationProperty("initialRetryDelayInSeconds", DefaultValue = 5)]
		public int InitialRetryDelayInSeconds
		{
			get
			{
				return (int) this["initialRetryDelayInSeconds"];
			}

			set
			{
				this["initialRetryDelayInSeconds"] = value;
			}
		}

		/// <inheritdoc />
		[ConfigurationProperty("maxRetries", DefaultValue = 5)]
		public int MaxRetries
		{
			get
			{
				return (int) this["maxRetries"];
			}

			set
			{
				this["maxRetries"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the messages in configuration.
		/// </summary>
		[ConfigurationProperty("messages", IsDefaultCollection = true)]
		public RestMessageConfigCollection Messages
		{
			get
			{
				return (RestMessageConfigCollection) this["messages"];
			}

			set
			{
				this["messages"] = value;
			}
		}
	}
}
