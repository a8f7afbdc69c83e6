/*
 * Declares settable integer settings for message retries and token timeouts.
 */
namespace Dratavo.HelpDesk.Framework.Messaging.Configuration
{
	public interface IMessageRetryConfig
	{
		int TokenTimeoutInSeconds { get; set; }
		int InitialRetryDelayInSeconds { get; set; }
		int MaxRetries { get; set; }
	}
}
