/*
 * Checks that the client's group lookup reads the server's inheritance flag and asks for inherited
 * groups. A Recipient answers the requests and records them. A small program that uses the client
 * is compiled with mcs, run under Mono through RunUnderMono, and its last output line is compared.
 * Run starts each tool, collects its output, and fails on a timeout or a nonzero exit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace Dratavo.HelpDesk.Framework.Tests
{
    /// <summary>
    /// The user groups McPublicServiceClient reads from the device-management server's api/security/users/{name}/groups,
    /// with the members the server names in its JSON.
    /// </summary>
    public class MobiControlUserGroupTests
    {
        [Fact]
        public void InheritedFlagFromTheServerIsRead()
        {
            // The handler ignores the request, so every request gets status 200 and the same
            // single group whose IsInherited is true.
            using var server = new Recipient(request => (200, "[{\"Name\":\"Admins\",\"GroupKind\":\"Application\",\"IsInherited\":true}]"));

            // The program prints the group's name and flag joined by a semicolon. Single throws if
            // the reply holds no group or more than one, so the program then ends with an error
            // instead of printing.
            string group = RunUnderMono(@"
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.HelpDesk.Framework.Client.MobiControl;
using Dratavo.HelpDesk.Framework.Security.Models;

public static class Program
{
    public static void Main(string[] args)
    {
        using (var client = new McPublicServiceClient(new RestApiConfigSection { Name = ""mc"", BaseUri = args[0] }))
        {
            var group = client.GetGroupsByUserName(""alice"").Result.Single();
            Console.WriteLine(group.GroupName + "";"" + group.IsInherited);
        }
    }
}", server.BaseUri + "MobiControl");

            Assert.Equal("Admins;True", group);
            // The client adds showGroupInheritance=true to the query, and the path keeps the
            // segment that was appended to the base URI ahead of api.
            Assert.Equal("/MobiControl/api/security/users/alice/groups?showGroupInheritance=true", server.Requests.Single().Path);
        }

        /// <summary>
        /// Compiles the program with Mono's mcs against the net48 HelpDesk libraries in the test driver's build output, runs
        /// it under Mono with the arguments and returns its last output line.
        /// </summary>
        private static string RunUnderMono(string source, params string[] args)
        {
            string libraries = typeof(MobiControlUserGroupTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "DriverDirectory").Value;
            string directory = Directory.CreateTempSubdirectory("helpdesk-groups").FullName;
            try
            {
                File.WriteAllText(Path.Combine(directory, "Program.cs"), source);
                // -lib lets mcs find each referenced assembly by its bare file name in the
                // libraries directory; every Dratavo assembly found there is referenced.
                Run(directory, libraries, "mcs", new[] { "-out:Program.exe", "-lib:" + libraries, "-r:System.Net.Http.dll", "-r:System.Configuration.dll" }
                    .Concat(Directory.GetFiles(libraries, "Dratavo.*.dll").Select(file => "-r:" + Path.GetFileName(file))).Append("Program.cs"));
                string output = Run(directory, libraries, "mono", args.Prepend("Program.exe"));
                // LastOrDefault gives null when the program printed nothing but blank lines.
                return output.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).LastOrDefault();
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        private static string Run(string directory, string libraries, string program, IEnumerable<string> args)
        {
            var start = new ProcessStartInfo(program) { WorkingDirectory = directory, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            // Program.exe is written to the temporary directory with no libraries beside it, so
            // MONO_PATH lets the runtime load them from the libraries directory.
            start.Environment["MONO_PATH"] = libraries;
            foreach (string arg in args) start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            // Standard error is read in the background while standard output is read to its end,
            // so neither pipe can fill up and stall the process.
            Task<string> error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            // The wait lasts 60 seconds; a process still running after that is killed before the
            // exception is thrown.
            if (!process.WaitForExit(60000)) { process.Kill(); throw new TimeoutException(program + " did not finish"); }
            if (process.ExitCode != 0) throw new InvalidOperationException(program + " failed: " + output + error.Result);
            return output;
        }
    }
}
