/*
 * Drives the migration tool through Run, which starts it as a separate Mono process with the given
 * arguments after the tool's path. Run returns the exit code together with standard output
 * followed by standard error. The tests cover help, argument errors and a server that refuses the
 * connection. One test calls a provider method directly, loading the tool's assemblies by
 * reflection from the tool's directory and working on their types through dynamic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xunit;

namespace Dratavo.HelpDesk.Migration.Tests
{
    /// <summary>
    /// Runs the database migration tool under Mono as a user would, and checks its output and exit code.
    /// </summary>
    public class MigrationToolTests
    {
        // An unhandled InvalidOperationException ends the tool with its HResult 0x80131509; the process sees the low byte.
        private const int RefusedExitCode = 0x09;

        [Fact]
        public void Help_PrintsUsage()
        {
            var (exitCode, output) = Run("-h");

            Assert.Equal(0, exitCode);
            Assert.Contains("-c|--conn", output);
        }

        /// <summary>
        /// The message-only case passes no arguments at all, and the first case gives other options
        /// but no -c. Every refusal must also print the usage.
        /// </summary>
        [Theory]
        [InlineData("Could not find a value for '-c|--conn'", "-s", "y", "-p", "Test")]
        [InlineData("Invalid arguments passed, none given.")]
        [InlineData("Could not parse the -c connection string.", "-c", "no such key=1")]
        public void BadArguments_AreRefused(string message, params string[] args)
        {
            var (exitCode, output) = Run(args);

            Assert.Equal(RefusedExitCode, exitCode);
            Assert.Contains(message, output);
            Assert.Contains("-c|--conn", output);
        }

        [Fact]
        public void UnreachableServer_ExitsWithMinusOne()
        {
            // Port 0 lets the system pick a free port. Stopping the listener at once leaves that
            // port with nothing listening, so the tool cannot reach a server there.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var (exitCode, output) = Run("-c", $"Data Source=127.0.0.1,{closedPort};User ID=sa;Password=x;Connect Timeout=2");

            // An exit code of -1 shows up to the process as its low byte, 255.
            Assert.Equal(255, exitCode);
            Assert.Contains("Migration of user data failed", output);
        }

        [Fact]
        public void TicketUpdate_KeepsANameWithNoUserRecord()
        {
            string tool = typeof(MigrationToolTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "Tool").Value;
            // Load reads an assembly that lies beside the tool. Because throwOnError is true, it
            // throws if the named type is not in that assembly.
            Type Load(string file, string type) => Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(tool), file)).GetType(type, true);
            Type userType = Load("Dratavo.HelpDesk.Service.Contracts.dll", "Dratavo.HelpDesk.Service.Contracts.UserInfo.UserInfoModel");
            dynamic ticket = Activator.CreateInstance(Load("Dratavo.HelpDesk.Service.Ticket.Database.Interface.dll", "Dratavo.HelpDesk.Service.Ticket.Database.Interface.IncidentTicketData"));
            ticket.IncidentTicketId = 1;
            ticket.Assignee = "carol";
            dynamic alice = Activator.CreateInstance(userType);
            alice.UserName = "alice";
            alice.UserInfoId = 5;
            // The list's element type is the user type loaded at run time, because the test
            // assembly does not reference it when compiled.
            var users = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(userType));
            users.Add(alice);
            // The lookup found alice but not carol: the ticket keeps its name and no database call is made.
            dynamic provider = Activator.CreateInstance(Load(Path.GetFileName(tool), "Dratavo.HelpDesk.Utility.DatabaseMigration.TicketMigrationProvider"), new object[] { null });

            dynamic updated = provider.UpdateIncidentTicketUserInfo(ticket, (dynamic)users);

            // The assignee's name has no entry in the user list, so no assignee id is set.
            Assert.Null(updated.AssigneeId);
        }

        private static (int ExitCode, string Output) Run(params string[] args)
        {
            string tool = typeof(MigrationToolTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "Tool").Value;
            var info = new ProcessStartInfo("mono") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            info.ArgumentList.Add(tool);
            foreach (string arg in args)
                info.ArgumentList.Add(arg);
            using var process = Process.Start(info);
            // Standard error is read in the background while standard output is read to its end,
            // so the tool cannot stall on a full pipe.
            var error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            // The tool gets at most sixty seconds; if it is still running after that, the
            // assertion fails.
            Assert.True(process.WaitForExit(60000), "the tool did not exit");
            return (process.ExitCode, output + error.Result);
        }
    }
}
