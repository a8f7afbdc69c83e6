/*
 * Enum choosing whether a rule's actions run in sequence or not.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.IoT.ManagementServer.WebEntities.RuleEntities
{
    public enum RuleActionExecutionMode
    {
        /// <summary>
        /// Value 0, so a mode left unset falls back to this one.
        /// </summary>
        NonSequential = 0,
        Sequential = 1
    }
}
