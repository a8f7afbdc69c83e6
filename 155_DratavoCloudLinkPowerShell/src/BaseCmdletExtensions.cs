/*
 * Builds user-facing results for a cmdlet. One helper makes a cancelled result that names the
 * command. The other makes an error text that combines the logged command line with either the
 * exception's own user message or a pointer to the log file.
 */
using System;
using Dratavo.CloudLink.Common;

namespace Dratavo.CloudLink.PowerShell
{
    internal static class BaseCmdletExtensions
    {
        public static ExecutionResult DefaultCancelledResult(this BaseCmdlet cmdlet)
        {
            if (cmdlet == null)
            {
                throw new ArgumentNullException(nameof(cmdlet));
            }

            // For example, Export-CloudLinkConfig yields "'Export-CloudLinkConfig' command has
            // been cancelled."
            return ExecutionResult.Cancelled($"'{cmdlet.CommandName}' command has been cancelled.");
        }

        public static string GetUiErrorMessage(this BaseCmdlet cmdlet, Exception exception)
        {
            if (cmdlet == null)
            {
                throw new ArgumentNullException(nameof(cmdlet));
            }

            // Only exceptions implementing IUserVisibleException show their own text; any other
            // exception gets the generic CheckLogFile resource.
            string message = exception is IUserVisibleException userVisibleException ? userVisibleException.UserMessage : AdministrationResources.CheckLogFile;
            return string.Format(AdministrationResources.FailedCommand, cmdlet.CommandLineLogEntry, Environment.NewLine, message);
        }
    }
}
