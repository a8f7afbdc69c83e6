using Dratavo.Connect.Common.Extensions;

namespace Dratavo.Connect.Simulators.Common
{
    /// <summary>
    /// Represents options for simulating error conditions, including delays and artificial failures.
    /// </summary>
    /// <remarks>
    /// This class is primarily used in testing or debugging scenarios to simulate error conditions such as
    /// network delays or artificial failures. It can help ensure that applications handle
    /// unexpected situations gracefully.
    /// </remarks>
    public class ErrorSimulationOptions
    {
        /// <summary>
        /// Gets or sets the configuration used to fail actions for testing.
        /// </summary>	
        /// <remarks>
        /// This property can be used to test error handling and retry mechanisms
        /// by failing specific actions.
        /// </remarks>
        public ActionFailureConfig ActionFailureConfig { get; set; } = new ActionFailureConfig();

        /// <summary>
        /// Gets or sets the time delay, in milliseconds, before devices simulate artificial delay.
        /// </summary>
        public int DelayMs { get; set; }

        /// <summary>
        /// Indicates whether the operation should be forced to fail for testing purposes.
        /// </summary>
        /// <remarks>
        /// This property can be used to simulate error conditions in a controlled manner, allowing developers to
        /// test error handling and retry mechanisms. It is intended for internal use or testing only and should not be
        /// enabled in production environments.
        /// </remarks>
        public bool Fail { get; set; }

        /// <summary>
        /// Applies the configured artificial delay and checks whether a failure is forced.
        /// </summary>
        /// <returns>True if the operation should be forced to fail, otherwise false.</returns>
        public async Task<bool> CheckErrorConditions()
        {
            // Zero or negative DelayMs skips the delay, so negative values never reach Task.Delay.
            if (DelayMs > 0)
            {
                // Simulate artificial delay based on settings
                await Task.Delay(DelayMs).ConfigureAwait(false);
            }

            if (Fail)
            {
                // Fail forced for testing
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether an action should simulate an error condition based on failure configuration and message
        /// identifier.
        /// </summary>
        /// <param name="msgId">The identifier of the message used to determine if the action should simulate failure.</param>
        /// <returns>true if the action should simulate an error condition given the failure configuration and message
        /// identifier; otherwise, false.</returns>
        public async Task<bool> ShouldActionSimulateError(string msgId)
        {
            // Forced failure and the configured delay are checked first, so Fail returns true even
            // when action failure simulation is off.
            if (await CheckErrorConditions()) return true;

            if (ActionFailureConfig.ActionFailureSimulationEnabled)
            {
                // When alert simulation claims the action, this returns false so the action itself
                // goes on and only the alert path fails; both checks use the same list.
                if (IsFailureWithtAlert(msgId))
                {
                    return false;
                }
                // An empty list means every action fails; otherwise msgId must match an entry
                // exactly, as name or ID, since HashSet uses ordinal comparison by default.
                if (ActionFailureConfig
                    .ListOfActionsToFail.Contains(msgId) ||
                    ActionFailureConfig.ListOfActionsToFail.IsNullOrEmpty())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether a timeout should be simulated for the specified action message.
        /// </summary>
        /// <param name="msgId">The identifier of the action message to evaluate for timeout simulation.</param>
        /// <returns>true if a timeout should be simulated for the given message; otherwise, false.</returns>
        public bool ShouldActionSimulateTimeOut(string msgId)
        {
            if (ActionFailureConfig.ActionTimeOutSimulationEnabled)
            {
                // An empty list applies the timeout to every action, the same rule the failure
                // checks use.
                if (ActionFailureConfig.ListOfActionsToFail.IsNullOrEmpty() ||
                    ActionFailureConfig.ListOfActionsToFail.Contains(msgId))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Simulates a prolonged timeout by introducing an asynchronous delay for the
        /// purpose of testing or debugging scenarios.
        /// </summary>
        /// <remarks>This method can be used to emulate a degraded timeout condition, such as a
        /// Rest-Simulator stall. The delay is applied using Task.Delay.</remarks>
        /// <returns>A task that represents the asynchronous timeout simulation.</returns>
        public async Task SimulateTimeOutForRestSim()
        {
            // Twelve minutes is fixed here and ignores DelayMs.
            await Task.Delay(TimeSpan.FromMinutes(12));
        }

        /// <summary>
        /// Determines whether an action should be simulated as a failure with an alert based on MetaTransaction-specific
        /// settings.
        /// </summary>
        /// <param name="msgId">The identifier of the message sent by the MetaTransaction that is being evaluated for failure simulation.</param>
        /// <returns>true if the action is configured to trigger a failure alert; otherwise, false.</returns>
        public bool IsFailureWithtAlert(string msgId)
        {
            if (ActionFailureConfig.ShouldMetaTransactionSendAlert)
            {
                // With ShouldMetaTransactionSendAlert on and an empty list, every action is
                // treated as an alert failure.
                if (ActionFailureConfig.ListOfActionsToFail.Contains(msgId) ||
                    ActionFailureConfig.ListOfActionsToFail.IsNullOrEmpty())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
