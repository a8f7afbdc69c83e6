using System;
using System.Threading.Tasks;
using Xunit;

namespace Dratavo.Connect.Common.Tests
{
    public class ShellExecuteTests
    {
        [Fact]
        public void ProcessAndReport_Finishes_WhenChildWritesMuchToStandardError()
        {
            var run = Task.Run(() => ShellExecute.ProcessAndReport("sh", "-c \"head -c 300000 /dev/zero >&2; echo done\""));

            Assert.True(run.Wait(TimeSpan.FromSeconds(30)), "the child blocked on a full standard error pipe");
            Assert.Equal((0, "done"), (run.Result.ExitCode, run.Result.Output.Trim()));
        }
    }
}
