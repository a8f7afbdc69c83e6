using System.Text.Json;
using Dratavo.Connect.ManagementServer.WebEntities;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class MaskPasswordHelperTests
{
    [Fact]
    public void UpdateKeepsEveryNewActionOfTheSameKind()
    {
        var stored = """[{"actionId":"email","inputs":{}}]""";
        var edited = """[{"actionId":"email","inputs":{}},{"actionId":"email","inputs":{}},{"actionId":"sms","inputs":{}}]""";

        // Two new email actions match the single stored one; both, plus the SMS action, must
        // survive the merge.
        var merged = MaskPasswordHelper.actioninput_Filter(stored, edited);

        Assert.Equal(3, JsonDocument.Parse(merged).RootElement.GetArrayLength());
    }
}
