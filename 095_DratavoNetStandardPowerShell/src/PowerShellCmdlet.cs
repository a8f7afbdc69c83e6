using System;
using System.Management.Automation;

namespace Dratavo.NetStandard.PowerShell
{
    /// <summary>
    /// Base class for Powershell cmdlets.
    /// </summary>
    public abstract class PowerShellCmdlet : PSCmdlet
    {
        /// <summary>The cmdlet listener.</summary>
        private readonly Lazy<ICmdLetListener> _listener;

        /// <summary>
        /// Parameters passed as part of the run, to be logged as command line text.
        /// </summary>
        /// <param name="builder">Builder instance.</param>
        public abstract void CommandLineArgumentsForLogging(ICommandLineBuilder builder);

        /// <summary>
        /// Gets the cmdlet listener.
        /// </summary>
        /// <returns>Listener instance.</returns>
        protected abstract ICmdLetListener GetListener();

        /// <summary>
        /// The operation performed by the cmdlet.
        /// </summary>
        protected abstract Abstractions.Result Operation();

        /// <summary>
        /// Constructor.
        /// </summary>
        protected PowerShellCmdlet()
        {
            // Lazy defers GetListener until first use, so a derived class's overridden GetListener
            // is not called from the base constructor before the derived fields are set.
            _listener = new Lazy<ICmdLetListener>(GetListener);
        }

        /// <summary>
        /// The cmdlet listener.
        /// </summary>
        private ICmdLetListener Listener => _listener.Value;

        /// <summary>
        /// Perform the command operation.
        /// </summary>
        protected override void ProcessRecord()
        {
            // A new id per record groups the start, error and completion lines of a single run.
            var correlation = Guid.NewGuid().ToString("D");
            try
            {
                // Building the command line text runs inside the try, so a failure there is also
                // logged and reported as Failed.
                Listener.Starting(correlation, this.GetCommandLineLog());
                Listener.Completed(correlation, Operation());
            }
            catch (Exception exception)
            {
                Listener.Error(correlation, exception);
                // After an error a second Completed with Failed is logged, so every run that
                // reaches the catch ends with a completion line.
                Listener.Completed(correlation, Abstractions.Result.Failed);
                HandleException(exception);
            }
        }

        /// <summary>
        /// Handle an exception in the run.
        /// </summary>
        /// <param name="exception">Instance.</param>
        private void HandleException(Exception exception)
        {
            // A PowerShellException carries a message meant for users, written as ordinary output;
            // the run does not terminate.
            if (exception is PowerShellException e)
            {
                WriteObject(e.UserMessage);
            }
            else
            {
                // Any other exception stops the pipeline as a terminating error after it has been
                // logged.
                ThrowTerminatingError(
                    new ErrorRecord(
                        exception,
                        exception.Message,
                        ErrorCategory.InvalidOperation,
                        null));
            }
        }
    }
}
