using Xunit;

namespace Dratavo.IoT.Programs.Tests
{
    public class WatchdogTests
    {
        /// <summary>
        /// The window reads its services from the shipped app.config, makes a row for each and
        /// reads their state at once: under Mono the service manager call is not implemented, so the
        /// program stops there, in the form's first refresh.
        /// </summary>
        [Fact]
        public void WatchdogReadsItsServicesAndStopsAtTheServiceManager()
        {
            using var watchdog = new MonoProgram("WatchdogDirectory", "xvfb-run", "-a mono Dratavo.IoT.Watchdog.exe");

            Assert.True(watchdog.WaitForExit(120), "the watchdog did not stop:\n" + watchdog.Output);
            Assert.NotEqual(0, watchdog.Process.ExitCode);
            Assert.Matches(@"System\.NotImplementedException[^\n]*\n\s*at System\.ServiceProcess\.UnixServiceController\.Refresh[\s\S]*Form1\.RefreshServiceStatus[\s\S]*Form1\.\.ctor", watchdog.Output);
        }
    }
}
