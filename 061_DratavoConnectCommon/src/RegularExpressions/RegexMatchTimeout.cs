using System;

namespace Dratavo.Connect.Common.RegularExpressions
{
    /// <summary>
    /// A place to store the default timeout for regular expression evaluation.
    /// </summary>
    public static class RegexMatchTimeout
    {
        /// <summary>
        /// Value of the default RegEx match timeout.
        /// </summary>
        public const int DefaultInMilliseconds = 1000;

        /// <summary>
        /// Convenience <see cref="TimeSpan"/> of the default regular expression evaluation timeout.
        /// Will throw a <see cref="System.Text.RegularExpressions.RegexMatchTimeoutException"/> if expression is longer evalutated than this.
        /// </summary>
        public static readonly TimeSpan Default = TimeSpan.FromMilliseconds(DefaultInMilliseconds);
    }
}
