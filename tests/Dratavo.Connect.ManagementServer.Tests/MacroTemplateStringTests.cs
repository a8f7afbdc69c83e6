using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Services.Macros;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class MacroTemplateStringTests
{
    [Fact]
    public async Task TextWithAnUnclosedMarkerIsKeptOnce()
    {
        // Text whose marker is never closed holds no macro, so it must come back unchanged,
        // exactly once.
        var template = new MacroTemplateString("Save 50% on toner", null!, MacrosConstants.MacroTemplateMarkerString);

        var result = await template.ResolveMacrosAsync(new MacroResolvingContext(null!), CancellationToken.None);

        Assert.Equal("Save 50% on toner", result);
    }
}
