using System.Globalization;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Services.Expressions;
using Dratavo.Connect.ManagementServer.WebEntities;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class FilterExEvaluationTests
{
    [Fact]
    public async Task DecimalPointValueComparedWithIntegerUnderCommaCulture()
    {
        var filter = new FilterExBoolLt
        {
            Left = new FilterExIdentifier { Name = "level" },
            Right = new FilterExIntLiteral { Value = 3 }
        };

        var saved = CultureInfo.CurrentCulture;
        // This culture uses a comma as its decimal separator. "2.5" must still read as 2.5, so
        // that 2.5 < 3 holds.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var (value, error) = await filter.EvaluateAsync(_ => ValueTask.FromResult<string?>("2.5"));

            Assert.Null(error);
            Assert.True(value);
        }
        finally
        {
            // Restored so later tests run under their own culture.
            CultureInfo.CurrentCulture = saved;
        }
    }

    [Fact]
    public async Task RelationalComparisonOfTwoStringsGivesAnExplanation()
    {
        var filter = new FilterExBoolGt
        {
            Left = new FilterExIdentifier { Name = "name" },
            Right = new FilterExStringLiteral { Value = "abc" }
        };

        var (value, error) = await filter.EvaluateAsync(_ => ValueTask.FromResult<string?>("xyz"));

        // Ordering two strings gives no value and an error text rather than false.
        Assert.Null(value);
        Assert.NotNull(error);
    }
}
