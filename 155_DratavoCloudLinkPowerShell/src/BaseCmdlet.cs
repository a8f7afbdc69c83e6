/*
 * Shared base for the cmdlets. ProcessRecord runs the subclass's Execute and turns any thrown
 * exception into a failed ExecutionResult through ProcessException. If the result has a message,
 * it writes that message to the pipeline. The result is kept in a field and handed to the
 * EndProcessing(ExecutionResult) hook once PowerShell's own EndProcessing has run. The
 * administration context and the command-line log text are both built lazily on first use. The log
 * text comes from the arguments the subclass adds in InitializeCommandArgumentsForLogging.
 */
using System;
using System.Management.Automation;
using Dratavo.CloudLink.Administration;
using Dratavo.CloudLink.Common;

namespace Dratavo.CloudLink.PowerShell
{
    public abstract class BaseCmdlet : PSCmdlet
    {
        private readonly Lazy<IAdministrationContext> _context = new Lazy<IAdministrationContext>(CmdletEnvironment.GetContext);
        private readonly Lazy<string> _commandLineLogEntry;
        private ExecutionResult _executionResult;

        protected BaseCmdlet()
        {
            CommandName = CmdletUtils.GetCmdletCommandName(GetType());
            // Starts with a default result so the EndProcessing hook has a value even if
            // ProcessRecord never assigns one.
            _executionResult = ExecutionResult.Create();
            // Deferred because PowerShell binds parameter properties after construction, so
            // building the text here would see them unset.
            _commandLineLogEntry = new Lazy<string>(GetCommandLineLogText);
        }

        public string CommandName { get; }

        public string CommandLineLogEntry => _commandLineLogEntry.Value;

        protected IAdministrationContext Context => _context.Value;

        protected override void ProcessRecord()
        {
            try
            {
                _executionResult = Execute();
            }
            catch (Exception exception)
            {
                // Catching every exception means a failure does not terminate the pipeline; it is
                // logged and reported as a failed result whose message is written like any other.
                _executionResult = ProcessException(exception);
            }

            if (_executionResult.HasMessage)
            {
                WriteObject(_executionResult.Message);
            }
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
            EndProcessing(_executionResult);
        }

        protected virtual void EndProcessing(ExecutionResult executionResult)
        {
        }

        protected abstract ExecutionResult Execute();

        protected virtual ExecutionResult ProcessException(Exception exception)
        {
            // The full exception, including its stack trace, goes only to the error trace; the
            // user receives the shorter message built by GetUiErrorMessage.
            Context.GetErrorTracer().Error($"\"{CommandLineLogEntry}\"{Environment.NewLine}{exception}");
            return ExecutionResult.Failed(this.GetUiErrorMessage(exception));
        }

        protected virtual void InitializeCommandArgumentsForLogging(CommandLineBuilder builder)
        {
        }

        internal string GetCommandLineLogText()
        {
            var builder = new CommandLineBuilder();
            InitializeCommandArgumentsForLogging(builder);
            return builder.GetCommandLineText(CommandName);
        }
    }
}
