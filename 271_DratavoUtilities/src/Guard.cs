/*
 * Validates arguments and throws on failure. Each check reads the parameter's name from a lambda
 * such as () => value through GetName, then throws through Throw, which builds the exception by
 * reflection from one string. Checks cover null, blank strings and whether a file or directory
 * exists, while Assure throws any parameterless exception type when a condition is false.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq.Expressions;

namespace Dratavo.Utilities
{
    public static class Guard
    {
        /// <summary>
        /// Argument should not be null.
        /// </summary>
        public static void ArgumentNotNull<T>(T argument, Expression<Func<T>> expression)
        {
            // Since T is unconstrained, this comparison is false for non-nullable value types, so
            // those never throw.
            if (argument == null)
                Throw<ArgumentNullException>(GetName<T>(expression));
        }

        /// <summary>
        /// Argument should not be blank(empty or only whitespace).
        /// </summary>
        public static void ArgumentNotBlank(string argument, Expression<Func<string>> expression)
        {
            if (!string.IsNullOrWhiteSpace(argument))
                return;

            var message = GetName(expression);
            // A null string gives ArgumentNullException named after the parameter, while "" or "
            // " gives ArgumentException with the blank message.
            if (argument == null)
                throw new ArgumentNullException(message);
            else
                Throw<ArgumentException>(string.Format(CultureInfo.InvariantCulture, "The '{0}' cannot be blank.", message));
        }

        /// <summary>
        /// Targeted <see cref="FileSystemInfo"/> should exist.
        /// </summary>
        public static void FileSystemInfoExists(FileSystemInfo argument, Expression<Func<FileSystemInfo>> expression)
        {
            if (argument == null)
                Throw<ArgumentNullException>(GetName(expression));

            if (argument.Exists)
                return;
                        
            // A missing DirectoryInfo raises DirectoryNotFoundException, and any other
            // FileSystemInfo raises FileLoadException, both carrying the full path.
            if (argument is DirectoryInfo)
                throw new DirectoryNotFoundException(argument.FullName);
            else
                throw new FileLoadException(argument.FullName);
        }

        /// <summary>
        /// Asserts the specified condition.
        /// </summary>
        /// <typeparam name="TException">The type of the exception.</typeparam>
        /// <param name="expression">The expression.</param>
        /// <exception cref="System.Exception">An expection is thrown if assertion checks false.</exception>
        public static void Assure<TException>(bool expression) where TException : Exception, new()
        {
            if (!expression)
                throw new TException();
        }

        private static void Throw<TException>(string message) where TException : Exception
        {
            // The single-string constructor receives the parameter name for ArgumentNullException
            // but the message for ArgumentException.
            throw (TException)Activator.CreateInstance(typeof(TException), message);
        }

        private static string GetName<T>(Expression<Func<T>> expression)
        {
            if(expression == null)
                throw new ArgumentNullException("expression");

            // For () => path this returns "path", and any body that is not a member access fails
            // the cast.
            return ((MemberExpression)expression.Body).Member.Name;
        }
    }
}
