using System.Text.Json;
using Dratavo.Connect.Simulators.Common.Sato;
using Xunit;

namespace Dratavo.Connect.Simulators.Tests;

/// <summary>
/// A printer's file directory (178) read back from its JSON status keeps its files.
/// </summary>
public class DirectoryDetailsTests
{
    [Fact]
    public void DeserializedDirectoryKeepsItsFiles()
    {
        var directory = JsonSerializer.Deserialize<DirectoryDetails>(
            "{\"files\":[{\"path\":\"/labels/a.lbl\",\"type\":\"label\",\"size\":120}]}");

        var file = Assert.Single(directory.GetFiles());
        Assert.Equal("/labels/a.lbl", file.Path);
    }
}
