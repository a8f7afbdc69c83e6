/*
 * Holds retry settings read from configuration. When a key is absent, the initializers give 10
 * attempts, a starting delay of 1000 and a base of 2.
 */
using Microsoft.Extensions.Configuration;
namespace Dratavo.IoT.Simulators.Common;

public class RetryConfig
{
    [ConfigurationKeyName("maxAttempts")]
    public int MaxAttempts { get; set; } = 10;

    [ConfigurationKeyName("initialRetryDelay")]
    public int InitialRetryDelay { get; set; } = 1000;

    [ConfigurationKeyName("retryExponentialBase")]
    public int RetryExponentialBase { get; set; } = 2;
}
