using System;
using System.Text.RegularExpressions;

namespace Dratavo.Connect.Common;

/// <summary>
/// A record to represent the difference between two <see cref="DateTime"/>.
/// </summary>
public readonly record struct DateTimeDifference(int Y, int M, int w, int D, int h, int m, int s)
{
    private static readonly Regex CorrectionTimeRegEx =
        new(
            "^now(?<sign>[+-])?(?:(?<Y>\\d+)Y)?(?:(?<M>\\d+)M)?(?:(?<w>\\d+)w)?(?:(?<D>\\d+)D)?(?:(?<h>\\d+)h)?(?:(?<m>\\d+)m)?(?:(?<s>\\d+)s)?$",
            RegexOptions.None, TimeSpan.FromSeconds(1));

    /// <summary>
    /// Checks if the <paramref name="value"/> preamble is correct.
    /// </summary>
    public static bool CheckNowDifferencePreamble(string value)
    {
        return value is not null && value.StartsWith("now");
    }

    /// <summary>
    /// Try to parse <paramref name="value"/> into a <see cref="DateTimeDifference"/>. <paramref name="value"/> usually come from user input.
    /// </summary>
    public static bool TryParseNowDifference(string value, out DateTimeDifference dateTimeDifference)
    {
        dateTimeDifference = default;

        // Plain "now" yields the default value, all zero, without running the regex.
        if (CheckNowDifferencePreamble(value) && value.Length == 3)
        {
            return true;
        }

        // The pattern is anchored and units must appear in the order Y M w D h m s; "now2h1D"
        // fails. A match that takes over one second throws.
        var match = CorrectionTimeRegEx.Match(value);

        if (!match.Success)
        {
            return false;
        }

        // A missing sign counts as minus, so "now1D" means one day earlier; only an explicit "+"
        // keeps values positive.
        var invert = match.Groups["sign"].Value != "+";
        // Empty groups parse as zero; a digit run beyond int range also gives zero rather than
        // failing.
        int y = int.TryParse(match.Groups["Y"].Value, out var v) ? v : 0;
        var M = int.TryParse(match.Groups["M"].Value, out v) ? v : 0;
        var w = int.TryParse(match.Groups["w"].Value, out v) ? v : 0;
        var D = int.TryParse(match.Groups["D"].Value, out v) ? v : 0;
        var h = int.TryParse(match.Groups["h"].Value, out v) ? v : 0;
        var m = int.TryParse(match.Groups["m"].Value, out v) ? v : 0;
        var s = int.TryParse(match.Groups["s"].Value, out v) ? v : 0;

        if (invert)
        {
            y = -y;
            M = -M;
            D = -D;
            h = -h;
            m = -m;
            s = -s;
            w = -w;
        }

        dateTimeDifference = new DateTimeDifference(y, M, w, D, h, m, s);
        return true;
    }

    public bool IsZero => Y == 0 && M == 0 && w == 0 && D == 0 && h == 0 && m == 0 && s == 0;

    /// <summary>
    /// Add this <see cref="DateTimeDifference"/> to a <see cref="DateTimeOffset"/> <paramref name="value"/>.
    /// </summary>
    public DateTimeOffset Apply(DateTimeOffset value)
    {
        // Units are applied largest first, and month ends are clamped by AddMonths, so order
        // changes results: "now-1M1D" on 31 March gives 28 or 29 February, then one day less.
        value = value.AddYears(Y);
        value = value.AddMonths(M);
        // A week is taken as seven days, so 2w adds 14 days.
        value = value.AddDays(7 * w);
        value = value.AddDays(D);
        value = value.AddHours(h);
        value = value.AddMinutes(m);
        value = value.AddSeconds(s);
        return value;
    }
}
