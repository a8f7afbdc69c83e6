/*
 * Derives a cmdlet's Verb-Noun command name from its CmdletAttribute and throws when the type
 * lacks one.
 */
using System;
using System.Linq;
using System.Management.Automation;

namespace Dratavo.CloudLink.PowerShell
{
    internal static class CmdletUtils
    {
        public static string GetCmdletCommandName(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // Passing false ignores attributes declared on base classes. For example,
            // ExportCloudLinkConfig yields VerbName "Export" and NounName "CloudLinkConfig",
            // giving "Export-CloudLinkConfig".
            var attribute = type.GetCustomAttributes(typeof(CmdletAttribute), false).FirstOrDefault() as CmdletAttribute;

            if (attribute == null)
            {
                throw new InvalidOperationException($"Attribute '{typeof(CmdletAttribute).Name}' not found.");
            }

            return $"{attribute.VerbName}-{attribute.NounName}";
        }

        /// <summary>
        /// Same lookup, for callers that have the type only as a generic argument.
        /// </summary>
        public static string GetCmdletCommandName<T>()
        {
            return GetCmdletCommandName(typeof(T));
        }
    }
}
