/*
 * Retry settings bound from camel-case configuration keys. When a key is absent, the defaults are
 * 10 attempts, an initial delay of 1000 and exponential base 2.
 */
using Microsoft.Extensions.Configuration;

namespace Dratavo.Connect.Simulators.Common;
public class RetryConfig
{
    [ConfigurationKeyName("maxAttempts")]
    public int MaxAttempts { get; set; } = 10;

    [ConfigurationKeyName("initialRetryDelay")]
    public int InitialRetryDelay { get; set; } = 1000;

    [ConfigurationKeyName("retryExponentialBase")]
    public int RetryExponentialBase { get; set; } = 2;
}
