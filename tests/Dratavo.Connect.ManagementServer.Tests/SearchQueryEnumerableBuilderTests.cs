using System.Linq;
using Dratavo.Connect.ManagementServer.Services.SearchQuery;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class SearchQueryEnumerableBuilderTests
{
    [Fact]
    public void ContainsFilterSkipsEntityWhoseFieldIsNull()
    {
        var expression = new SearchQueryExpression("Name", SearchQueryFilterOperation.Contains, "prin", SearchQueryFieldValueType.String);
        // The null entry must be skipped rather than throw, and "prin" matching "Printer" shows
        // the match ignores case.
        var result = SearchQueryEnumerableBuilder.BuildWhereExpr(new[] { "Printer", null, "Camera" }, expression, (x, _) => x).ToList();
        Assert.Equal(new[] { "Printer" }, result);
    }
}
