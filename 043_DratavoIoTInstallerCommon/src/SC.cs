/*
 * Wraps the Windows sc.exe tool to create, configure and delete services. Each call starts sc with
 * no window, captures only standard output, reads it to the end before waiting for exit, and
 * returns (true, output) on exit code 0 or (false, output) otherwise. Arguments are added through
 * ArgumentList, so .NET quotes each one separately. The error stream is not captured, so any
 * message sc writes there is not included in the result.
 */
using System.Diagnostics;

namespace Dratavo.IoT.Installer.Common
{
    public static class SC
    {
        public static (bool success, string message) Create(string serviceName, string displayName, string serviceDescription, string path, bool isRunAutomaticallyOnStartup)
        {
            var message = string.Empty;

            // sc's "delayed-auto" starts the service automatically after boot with a delay, and
            // "demand" leaves it to be started manually.
            var startMode = isRunAutomaticallyOnStartup ? "delayed-auto" : "demand";
            var process = new Process();
            process.StartInfo.FileName = "sc";
            // The binary path is wrapped in quotes unless it already starts with one, so a path
            // with spaces stays a single path: C:\Program Files\Svc\svc.exe becomes "C:\Program
            // Files\Svc\svc.exe".
            var quotedPath = path.StartsWith("\"") ? path : "\"" + path + "\"";
            // sc expects each "key=" and its value as separate tokens, which is why "binPath=",
            // "DisplayName=" and "start=" stand apart from their values.
            foreach (var argument in new[] { "create", serviceName, "binPath=", quotedPath, "DisplayName=", displayName, "start=", startMode })
                process.StartInfo.ArgumentList.Add(argument);
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.UseShellExecute = false;
            process.Start();
            message = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            // When creation fails, the description step is skipped and only create's output is
            // returned.
            if (process.ExitCode != 0)
            {
                return (false, message);
            }

            // A fresh Process runs the second command, and its output is appended, so message
            // holds the output of both steps.
            process = new Process();
            process.StartInfo.FileName = "sc";
            foreach (var argument in new[] { "description", serviceName, serviceDescription })
                process.StartInfo.ArgumentList.Add(argument);
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.UseShellExecute = false;
            process.Start();
            message += process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            if (process.ExitCode != 0)
            {
                return (false, message);
            }

            return (true, message);
        }

        public static (bool success, string message) SetRecoveryActions(string serviceName)
        {
            var message = string.Empty;

            // reset= 86400 seconds, one day, is the period after which the failure count resets.
            // The actions restart the service after 120000 ms, two minutes, on the first and
            // second failure, and the empty final pair sets nothing after that.
            var process = new Process
            {
                StartInfo =
                {
                    FileName = "sc",
                    ArgumentList = { "failure", serviceName, "reset=", "86400", "actions=", "restart/120000/restart/120000//" },
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                }
            };
            process.Start();
            message = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            if (process.ExitCode != 0)
            {
                return (false, message);
            }

            return (true, message);
        }

        public static (bool success, string message) SetManualStartMode(string serviceName)
        {
            var message = string.Empty;

            // Switches an existing service to manual start, the same mode Create uses when
            // automatic start is not requested.
            var process = new Process
            {
                StartInfo =
                {
                    FileName = "sc",
                    ArgumentList = { "config", serviceName, "start=", "demand" },
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                }
            };
            process.Start();
            message = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            if (process.ExitCode != 0)
            {
                return (false, message);
            }

            return (true, message);
        }

        public static (bool success, string message) Delete(string serviceName)
        {
            var message = string.Empty;

            var process = new Process
            {
                StartInfo =
                {
                    FileName = "sc",
                    ArgumentList = { "delete", serviceName },
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                }
            };
            process.Start();
            message = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            if (process.ExitCode != 0)
            {
                return (false, message);
            }

            return (true, message);
        }
    }
}
