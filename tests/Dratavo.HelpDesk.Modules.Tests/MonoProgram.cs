using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Dratavo.HelpDesk.Modules.Tests
{
    /// <summary>
    /// Compiles a small program with Mono's mcs against the net48 HelpDesk libraries in the console host's build output
    /// and runs it under Mono.
    /// </summary>
    internal static class MonoProgram
    {
        /// <summary>
        /// Runs the program with the arguments, beside the given config when there is one, and returns its output lines.
        /// </summary>
        public static string[] Run(string source, string config, params string[] args)
        {
            string libraries = Path.Combine(Metadata("Root"), "107_DratavoHelpDeskHostingConsole", "bin", Metadata("Configuration"), "net48");
            string directory = Directory.CreateTempSubdirectory("helpdesk-program").FullName;
            try
            {
                File.WriteAllText(Path.Combine(directory, "Program.cs"), source);
                if (config != null) File.WriteAllText(Path.Combine(directory, "Program.exe.config"), config);
                Run(directory, libraries, "mcs", new[] { "-out:Program.exe", "-lib:" + libraries, "-r:System.Net.Http.dll", "-r:System.Configuration.dll" }
                    .Concat(Directory.GetFiles(libraries, "Dratavo.*.dll").Select(file => "-r:" + Path.GetFileName(file))).Append("Program.cs"));
                string output = Run(directory, libraries, "mono", args.Prepend("Program.exe"));
                return output.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        private static string Run(string directory, string libraries, string program, IEnumerable<string> args)
        {
            var start = new ProcessStartInfo(program) { WorkingDirectory = directory, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            start.Environment["MONO_PATH"] = libraries;
            foreach (string arg in args) start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            Task<string> error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            if (!process.WaitForExit(60000)) { process.Kill(); throw new TimeoutException(program + " did not finish"); }
            if (process.ExitCode != 0) throw new InvalidOperationException(program + " failed: " + output + error.Result);
            return output;
        }

        private static string Metadata(string key) =>
            typeof(MonoProgram).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value;
    }
}
