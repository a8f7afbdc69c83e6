using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Json;
using Xunit;

namespace Dratavo.Connect.Common.Tests;

public class AutoNumberToStringConverterTests
{
    private sealed class Range
    {
        [JsonConverter(typeof(AutoNumberToStringConverter))]
        public string MaxValue { get; set; }
    }

    [Fact]
    public void A_decimal_number_is_read_as_invariant_text()
    {
        var culture = CultureInfo.CurrentCulture;
        // de-DE uses a comma as its decimal separator, so reading the number with the current
        // culture would give "1,5".
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal("1.5", JsonSerializer.Deserialize<Range>("""{"MaxValue":1.5}""")!.MaxValue);
        }
        finally
        {
            // Restored so later tests do not run under the changed culture.
            CultureInfo.CurrentCulture = culture;
        }
    }
}
