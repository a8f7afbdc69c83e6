/*
 * Runs external programs in three ways. The first runs synchronously, capturing standard output
 * and logging by exit code. The second starts a process detached and checks after one second that
 * it is still running. The third, on non-Windows only, launches the program as a transient systemd
 * unit through sudo and then checks it through the synchronous runner.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Versioning;
using Dratavo.Connect.Common.Logging;
using ILogger = Serilog.ILogger;

namespace Dratavo.Connect.Common;

public static class ShellExecute
{
    /// <summary>
    /// The logger is tagged with this class's type.
    /// </summary>
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    public static (int ExitCode, string Output) ProcessAndReport(string program, string? args = null, bool runWithConsoleWindow = false, string? workingDir = null, int? toleratedExitCode = null)
    {
        Log.Debug("Running Process: {Program} {Args}", program, args);
        // Redirecting the output streams requires UseShellExecute to be false.
        var startInfo = new ProcessStartInfo(program)
        {
            UseShellExecute = false,
        };
        if (!runWithConsoleWindow)
        {
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;
        }

        startInfo.RedirectStandardError = true;
        startInfo.RedirectStandardOutput = true;
        if (!string.IsNullOrEmpty(args))
        {
            startInfo.Arguments = args;
        }

        if (workingDir is not null)
        {
            startInfo.WorkingDirectory = workingDir;
        }

        var process = Process.Start(startInfo)!;
        // Output is read in full before waiting; standard error is drained in the background and
        // discarded.
        _ = process.StandardError.ReadToEndAsync();
        // Reading standard output to the end before waiting avoids a deadlock when the child fills
        // the pipe buffer and blocks.
        var output = process.StandardOutput.ReadToEnd();

        process.WaitForExit();
        // Exit code 0, or the tolerated code, logs at Debug; anything else logs at Error. A null
        // toleratedExitCode never matches, so only 0 counts as success then.
        var logFunc = process.ExitCode == 0 || process.ExitCode == toleratedExitCode ? (Action<string>)Log.Debug : Log.Error;
        logFunc($"  Exit Code: {process.ExitCode}");
        if (!string.IsNullOrWhiteSpace(output))
        {
            logFunc($"  {output}");
        }

        return (process.ExitCode, output);
    }

    public static async Task<Process?> StartNonBlockingProcessAsync(string program, string args)
    {
        // Process.Start can return null, and a process that exits at once is also treated as a
        // failure.
        var startedProcess = Process.Start(program, args);
        if (startedProcess is null || startedProcess.HasExited)
        {
            Log.Error("Failed to start the {Program} process, Exit Code: {ExitCode}, Exit Time: {ExitTime}",
                program, startedProcess?.ExitCode, startedProcess?.ExitTime);
            return null;
        }

        // Fail if the process crashed during startup
        await Task.Delay(TimeSpan.FromSeconds(1));
        if (startedProcess.HasExited)
        {
            Log.Error("Failed to start the {Program} process. Start Time: {StartTime}, Exit Code: {ExitCode}, Exit Time: {ExitTime}",
                program, startedProcess.StartTime, startedProcess.ExitCode, startedProcess.ExitTime);
            return null;
        }

        return startedProcess;
    }
    [UnsupportedOSPlatform("windows")]
    public static async Task<string?> StartProcessAsSystemdUnitAsync(string program, string args)
    {
        // The "N" format gives 32 hex digits without hyphens, which are used as the unit name.
        var id = Guid.NewGuid().ToString("N");

        // sudo runs systemd-run, and program and args are appended as given.
        var systemdArgs = $"systemd-run --quiet --no-block --unit={id} {program} {args}";

        var processInfo = new ProcessStartInfo("/usr/bin/sudo", systemdArgs);
        var process = new Process() { StartInfo = processInfo };

        process.Start();
        // --no-block lets systemd-run return without waiting for the unit to start, so this wait
        // returns promptly.
        await process.WaitForExitAsync();

        if (process.ExitCode != 0)
        {
            Log.Error("Failed to start the {Program}, Systemd Unit: {Id}, Exit Code: {ExitCode}, Exit Time: {ExitTime}",
                program, id, process.ExitCode, process.ExitTime);
            return null;
        }

        // Fail if the process crashed almost immediately
        await Task.Delay(TimeSpan.FromSeconds(1));
        // systemctl is-active exits 0 only for an active unit. Because it goes through
        // ProcessAndReport, a failure also logs the exit code.
        var (status, _) = ProcessAndReport("systemctl", $"is-active {id}");
        if (status != 0)
        {
            Log.Error("Failed to start the {Program} process. Systemd Unit: {Id}", program, id);
            return null;
        }

        // The caller gets the systemd unit name rather than a Process.
        return id;
    }
}
