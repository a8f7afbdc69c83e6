using System;
using System.Management.Automation;

namespace Dratavo.NetStandard.PowerShell
{
    /// <summary>
    /// Extension methods for <see cref="PowerShellCmdlet"/>.
    /// </summary>
    public static class PowerShellCmdletExtensions
    {
        /// <summary>
        /// Gets the command line text for logging.
        /// </summary>
        /// <param name="cmdlet">Instance.</param>
        /// <returns>String.</returns>
        public static string GetCommandLineLog(this PowerShellCmdlet cmdlet)
        {
            // A new builder per call means arguments never carry over between runs.
            if (cmdlet == null) throw new ArgumentNullException(nameof(cmdlet));
            var builder = new CommandLineBuilder();
            cmdlet.CommandLineArgumentsForLogging(builder);
            // The command name comes from the CmdletAttribute, so a derived cmdlet without one
            // throws here.
            return builder.GetCommandLineText(cmdlet.GetCommandName());
        }
    }
}
