using System;
using System.IO;
using Dratavo.Connect.Common.LocalSettings;
using Xunit;

namespace Dratavo.Connect.Common.Tests
{
    public class PathsTests
    {
        private static readonly string ConnectRoot =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DRATAVO", "Connect");

        [Fact]
        public void SettingsFile_IsUnderComponentConfigFolder()
        {
            Assert.Equal(Path.Combine(ConnectRoot, "ManagementServer", "Config", "appsettings.json"),
                Paths.GetPathForAppConfigJson("ManagementServer"));
            Assert.Equal(Path.Combine(ConnectRoot, "LoggingService", "Config", "appsettings.config"),
                Paths.GetPathForAppConfig("LoggingService"));
        }

        [Fact]
        public void ComponentNames_LoseProductPrefix_AndRelativePathsGetRoot()
        {
            var exe = OperatingSystem.IsWindows() ? "Dratavo.Connect.ManagementServer.exe" : "dratavo.connect.ManagementServer";
            Assert.Equal("ManagementServer", Paths.GetNameFromExecPath(Path.Combine("opt", exe)));
            Assert.Equal("Dratavo.Other", Paths.GetNameFromExecPath(OperatingSystem.IsWindows() ? "Dratavo.Other.exe" : "Dratavo.Other"));

            Assert.Equal(Path.Combine(ConnectRoot, "Archive"), "Archive".AddConnectRootIfMisssing());
            var rooted = Path.Combine(Path.GetTempPath(), "x");
            Assert.Equal(rooted, rooted.AddConnectRootIfMisssing());
        }

        [Fact]
        public void ProgramRoot_IsThreeFoldersAboveTheEntryProgram()
        {
            var entryDir = new FileInfo(System.Reflection.Assembly.GetEntryAssembly()!.Location).Directory!;

            Assert.Equal(entryDir.Parent!.Parent!.Parent!.FullName, Paths.GetProgramFilePathConnect().TrimEnd(Path.DirectorySeparatorChar));
        }
    }
}
