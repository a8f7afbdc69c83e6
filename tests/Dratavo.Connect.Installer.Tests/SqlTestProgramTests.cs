using System.Threading.Tasks;
using Dratavo.Connect.SQLTest;
using Xunit;

namespace Dratavo.Connect.Installer.Tests;

// 030: the installer runs the SQL test with one connection string and reads its exit code (ReturnCodes).
public class SqlTestProgramTests
{
    [Fact]
    public async Task UnreachableServer_GivesGeneralFailureCode()
    {
        // Nothing listens on port 1; on Linux the Windows identity lookup fails first, which the code also maps to 2.
        int code = await Program.Main(new[] { "Server=tcp:127.0.0.1,1;Connect Timeout=1;Integrated Security=false;User ID=u;Password=p;Encrypt=false" });
        Assert.Equal(2, code);
    }

    [Fact]
    public async Task MalformedConnectionString_GivesGeneralFailureCode()
    {
        Assert.Equal(2, await Program.Main(new[] { "this is not a connection string" }));
    }

    [Fact]
    public async Task WrongArgumentCount_GivesArgsCodeBeforeAnyDatabaseAccess()
    {
        Assert.Equal(3, await Program.Main(new string[0]));
        Assert.Equal(3, await Program.Main(new[] { "a", "b" }));
    }
}
