using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.NetStandard.PowerShell
{
    /// <summary>
    /// Builds output in the style of command line syntax.
    /// </summary>
    internal sealed class CommandLineBuilder : ICommandLineBuilder
    {
        /// <summary>
        /// Parameters
        /// </summary>
        private readonly Dictionary<string, Tuple<object>> _arguments = new Dictionary<string, Tuple<object>>();

        /// <inheritdoc />
        public ICommandLineBuilder AddFlag(string flag)
        {
            // A null value marks a flag. A name added twice throws ArgumentException from the
            // dictionary, whether as flag or value.
            _arguments.Add(flag, null);
            return this;
        }

        /// <inheritdoc />
        public ICommandLineBuilder Add<T>(string name, T value)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException(name);
            if (value == null) throw new ArgumentNullException(nameof(value));
            // The value is wrapped so a present value is never confused with the null that marks a
            // flag.
            _arguments.Add(name, Tuple.Create((object)value));
            return this;
        }

        /// <summary>
        /// Gets the command line text for the command with the added arguments.
        /// </summary>
        /// <param name="command">Command name.</param>
        /// <returns>Command line text.</returns>
        public string GetCommandLineText(string command)
        {
            if (string.IsNullOrWhiteSpace(command)) throw new ArgumentException(command);
            // With no arguments the text is the bare command name, with no trailing space.
            if (!_arguments.Any()) return command;
            // Arguments appear in the order added, e.g. "Get-Item -Path 'C:\a' -Force".
            return command + " " + string.Join(" ", _arguments.Select(p =>
            {
                var key = p.Key;
                var value = p.Value;
                return GetArgumentText(key, value);
            }));
        }

        /// <summary>
        /// Argument with optional value.
        /// </summary>
        /// <param name="key">Argument name.</param>
        /// <param name="value">Optional value.</param>
        /// <returns>String if value non-null else just the argument text with the hyphen prefix.</returns>
        private static string GetArgumentText(string key, Tuple<object> value)
        {
            // The value is wrapped in single quotes as it stands; a quote inside the value is not
            // escaped.
            return value == null ?  $"-{key}" : string.Format(
                @"-{0} '{1}'",
                key,
                value.Item1);
        }
    }
}
