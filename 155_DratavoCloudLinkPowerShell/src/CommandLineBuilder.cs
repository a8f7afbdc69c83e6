/*
 * Collects named argument values and renders them after a command name as PowerShell-style text
 * for logs. Names come from property lambdas, from explicit name/value pairs, or from valueless
 * flags. All of them share one dictionary, so a name can be added only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dratavo.CloudLink.PowerShell
{
    public sealed class CommandLineBuilder
    {
        private readonly Dictionary<string, object> _arguments = new Dictionary<string, object>();

        public CommandLineBuilder Add<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
            {
                throw new ArgumentNullException(nameof(propertyExpression));
            }

            // The cast throws InvalidCastException unless the lambda body is a plain member access
            // such as () => Name.
            var memberExpression = (MemberExpression) propertyExpression.Body;
            string name = memberExpression.Member.Name;
            // Compiling and invoking the lambda reads the property's current value at the time of
            // the call.
            var value = propertyExpression.Compile().Invoke();

            return Add(name, value);
        }

        public CommandLineBuilder AddFlag(string flag)
        {
            // A flag is stored with a null value, which GetArgumentText renders without quotes;
            // adding an existing name throws ArgumentException.
            _arguments.Add(flag, null);
            return this;
        }

        public CommandLineBuilder Add<T>(string name, T value)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException(name);
            }

            _arguments.Add(name, value);
            return this;
        }

        public string GetCommandLineText(string command)
        {
            if (string.IsNullOrWhiteSpace(command))
            {
                throw new ArgumentException(command);
            }

            // With no arguments this returns just the command. Otherwise the pairs are joined with
            // spaces, for example "Remove-CloudLinkClient -Name 'abc'".
            return !_arguments.Any() ? $"{command}" : $"{command} {string.Join(" ", _arguments.Select(p => GetArgumentText(p.Key, p.Value)))}";
        }

        private static string GetArgumentText(string key, object value)
        {
            // Any null value, even one added through Add, prints as a bare switch such as
            // "-Force".
            return value == null ? $"-{key}" : $"-{key} '{value}'";
        }
    }
}
