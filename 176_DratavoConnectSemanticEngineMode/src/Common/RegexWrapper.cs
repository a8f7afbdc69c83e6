/*
 * A source-generated regex that finds word#word tokens such as "ab_1#x.y-2" anywhere in a string.
 * It uses non-backtracking matching and a 1000 ms timeout.
 */
using System.Text.RegularExpressions;

namespace Dratavo.Connect.Common
{
    public static partial class RegexWrapper
    {
        [GeneratedRegex("[A-Za-z0-9_-]+#[A-Za-z0-9_.-]+", RegexOptions.CultureInvariant | RegexOptions.NonBacktracking, 1000)]
        public static partial Regex DataPointRegex();
    }
}
