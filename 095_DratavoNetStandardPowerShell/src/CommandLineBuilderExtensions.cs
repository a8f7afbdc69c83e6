using System;
using System.Linq.Expressions;

namespace Dratavo.NetStandard.PowerShell
{
    /// <summary>
    /// Extension methods for <see cref="ICommandLineBuilder"/>.
    /// </summary>
    public static class CommandLineBuilderExtensions
    {
        /// <summary>
        /// Adds a flag only.
        /// </summary>
        /// <param name="builder">Instance</param>
        /// <param name="propertyExpression">Expression to determine name</param>
        /// <returns>Instance</returns>
        public static ICommandLineBuilder AddFlag<T>(
            this ICommandLineBuilder builder,
            Expression<Func<T>> propertyExpression)
        {
            if (builder == null) throw new ArgumentNullException(nameof(builder));
            if (propertyExpression == null) throw new ArgumentNullException(nameof(propertyExpression));
            // The body must be a member access such as () => Force; any other expression throws
            // InvalidCastException here.
            var name = ((MemberExpression)propertyExpression.Body).Member.Name;
            // Only the member name is used; its value is never evaluated.
            builder.AddFlag(name);
            return builder;
        }

        /// <summary>
        /// Adds a flag with value argument.
        /// </summary>
        /// <param name="builder">Instance</param>
        /// <param name="propertyExpression">Expression to determine property name and value</param>
        /// <returns>Instance</returns>
        public static ICommandLineBuilder Add<T>(
            this ICommandLineBuilder builder,
            Expression<Func<T>> propertyExpression)
        {
            if (builder == null) throw new ArgumentNullException(nameof(builder));
            if (propertyExpression == null) throw new ArgumentNullException(nameof(propertyExpression));
            // The parameter name is taken from the member name, e.g. () => Path gives "-Path".
            var name = ((MemberExpression)propertyExpression.Body).Member.Name;
            var function = propertyExpression.Compile();
            // Compiling and invoking reads the current value on every call; a null value makes the
            // builder throw ArgumentNullException.
            var value = function();
            builder.Add(name, value);
            return builder;
        }
    }
}
