using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Security.Authentication;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Dratavo.CloudLink.Abstractions.Transport;


namespace Dratavo.CloudLink.Server
{
    /// <summary>
    /// A wrapper class around the underlying service broker client to automatically re-start the continues registration
    /// on failures and to hide general issues
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class ServerWrapper
    {
        public readonly ILogger _logger;
        public readonly ITransportConfiguration _transportConfiguration;
        public const int RetryAttempts = int.MaxValue;
        //To mitigate the potential time loss from the lag between timeout and retries.
        private const int SecondsBeforeDeadlineReconnect = -10;

        public ServerWrapper(ILogger logger, ITransportConfiguration transportConfiguration)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _transportConfiguration = transportConfiguration ?? throw new ArgumentNullException(nameof(transportConfiguration));
        }

        /// <summary>
        /// Logs and rethrows; invalid credentials are rethrown unchanged so the caller can stop
        /// instead of retrying.
        /// </summary>
        public async Task HandleFaults(Func<Task> serviceCall)
        {
            if (serviceCall == null)
            {
                throw new ArgumentNullException(nameof(serviceCall));
            }

            try
            {
                await serviceCall();
            }
            catch (InvalidCredentialException ex)
            {
                _logger.LogError(string.Format(CultureInfo.InvariantCulture, $@"Can't start server due to invalid client id/secret {ex.Message}", Environment.NewLine, ex));
                throw;
            }
            catch (Grpc.Core.RpcException ex)
            {
                _logger.LogError(string.Format(CultureInfo.InvariantCulture, @""
                    + @"Operation failed:{0}{1}{0}" +
                    @"Attempting to re-throw the original exception ...", Environment.NewLine, ex));

                Exception swallow = null;

                try
                {
                    // Rebuilds the exception through a constructor taking one string, with the
                    // full text of the original as its message. If the type has no such
                    // constructor, the original is rethrown below.
                    swallow = Activator.CreateInstance(ex.GetType(), ex.ToString()) as Exception;
                }
                catch { }

                if (swallow != null)
                {
                    throw swallow;
                }

                throw;
            }
        }

        /// <summary>
        /// Runs the specified invocation and retries if the underlying service fails. This will preserve certain specific error details from
        /// the server into the client so that a retry operation is more intelligent than the default behavior
        /// </summary>
        public async Task RetryOnFailureAsync(Func<Task> serviceCall, Func<Exception, Task> failureHandler)
        {
            if (serviceCall == null)
                throw new ArgumentNullException(nameof(serviceCall));
            if (failureHandler == null)
                throw new ArgumentNullException(nameof(failureHandler));

            var retryAttempts = 1;
            // Loops until serviceCall ends without a fault (it does so only once stopped), throws
            // invalid credentials or the attempt count reaches RetryAttempts. With int.MaxValue,
            // other failures are retried almost without limit.
            while (true)
            {
                Exception eOuter = null;
                try
                {
                    //Deal with this race condition by using a deadline to give us buffer zone.
                    var deadline = this._transportConfiguration.GetCallDeadline();
                    // DateTime.MaxValue means no deadline, so the call is awaited to completion.
                    if (deadline == DateTime.MaxValue)
                    {//Handling deadline explicitly. We should honor it if it has been set.
                        await serviceCall();
                        return;
                    }
                    else
                    {
                        var time = deadline - DateTime.UtcNow;
                        // The wait ends 10 seconds before the deadline. For example, a deadline 60
                        // seconds away gives a 50-second delay. After the delay the loop starts a
                        // new call without awaiting the old one; a call that ends before the delay
                        // is awaited so its fault is observed here.
                        var callTask = serviceCall();
                        var completed = await Task.WhenAny(callTask, Task.Delay(TimeSpan.FromSeconds(time.TotalSeconds + SecondsBeforeDeadlineReconnect)));
                        if (completed == callTask)
                        {
                            await callTask;
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    eOuter = ex;
                };

                if (eOuter != null)
                {
                    // Exact type match, so subclasses of InvalidCredentialException are still
                    // retried.
                    if (retryAttempts >= RetryAttempts || eOuter.GetType() == typeof(InvalidCredentialException))
                    {
                        if (eOuter is Exception capturedException)
                            ExceptionDispatchInfo.Capture(capturedException).Throw();
                        else
                            throw eOuter;
                    }

                    // Runs before the reconnect delay, so the handler sees each failure before the
                    // next attempt.
                    await failureHandler(eOuter);

                    await Task.Delay(_transportConfiguration.DelayBetweenReconnects);
                    retryAttempts++;
                }
            }
        }
    }
}
