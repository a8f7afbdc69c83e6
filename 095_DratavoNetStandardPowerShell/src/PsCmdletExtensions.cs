using System;
using System.Linq;
using System.Management.Automation;

namespace Dratavo.NetStandard.PowerShell
{
    /// <summary>
    /// Extension methods for PSCmdlet.
    /// </summary>
    public static class PsCmdletExtensions
    {
        /// <summary>
        /// Write a user minimal completion line.
        /// </summary>
        /// <param name="cmdlet">Instance.</param>
        public static void Succeeded(this PSCmdlet cmdlet)
        {
            if (cmdlet == null) throw new ArgumentNullException(nameof(cmdlet));
            cmdlet.WriteObject($"{cmdlet.GetCommandName()} succeeded.");
        }

        /// <summary>
        /// Write a user minimal completion line.
        /// </summary>
        /// <param name="cmdlet">Instance.</param>
        public static void Failed(this PSCmdlet cmdlet)
        {
            if (cmdlet == null) throw new ArgumentNullException(nameof(cmdlet));
            cmdlet.WriteObject($"{cmdlet.GetCommandName()} failed.");
        }

        /// <summary>
        /// Determine the Verb-Noun of a cmdlet.
        /// </summary>
        /// <param name="cmdlet">Instance.</param>
        /// <returns>String</returns>
        public static string GetCommandName(this PSCmdlet cmdlet)
        {
            if (cmdlet == null) throw new ArgumentNullException(nameof(cmdlet));
            // Only an attribute declared directly on the concrete type is found, since inherited
            // attributes are excluded; a missing one throws InvalidOperationException.
            var attribute = cmdlet.GetType().GetCustomAttributes(typeof(CmdletAttribute), false).FirstOrDefault() as CmdletAttribute
                            ?? throw new InvalidOperationException($"Attribute '{typeof(CmdletAttribute).Name}' not found.");
            // Produces the Verb-Noun form, e.g. Get and Item give "Get-Item".
            return attribute.VerbName + "-" + attribute.NounName;
        }
    }
}
