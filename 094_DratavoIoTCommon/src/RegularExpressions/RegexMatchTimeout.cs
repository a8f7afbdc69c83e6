/*
 * Holds a shared one-second regex match timeout, as a millisecond constant and as a TimeSpan.
 */
using System;

namespace Dratavo.IoT.Common.RegularExpressions
{
    public static class RegexMatchTimeout
    {
        public const int DefaultInMilliseconds = 1 * 1000;

        public static readonly TimeSpan Default = TimeSpan.FromMilliseconds(DefaultInMilliseconds);
    }
}
