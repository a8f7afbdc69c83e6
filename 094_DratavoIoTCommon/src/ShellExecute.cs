using System;
using System.Diagnostics;
using System.Reflection;
using Serilog;
using Dratavo.IoT.Common.Logging;

namespace Dratavo.IoT.Common;

/// <summary>
///     For invoking command line scripts.
/// </summary>
public static class ShellExecute
{
    /// <summary>
    /// Logger creation is deferred, since this static class can be used before logging is
    /// configured.
    /// </summary>
    private static readonly ILogger Log = new LazyLogger(MethodInfo.GetCurrentMethod().DeclaringType!);

    /// <summary>
    ///     Runs a program with the supplied arguments.
    /// </summary>
    /// <param name="program">Path to the program to be run.</param>
    /// <param name="args">Arguments to run with the process.</param>
    /// <param name="workingDir">Working directory to override the current directory with.</param>
    /// <param name="toleratedExitCode">Exit code that should not generate an error log.</param>
    /// <returns>Standard output written by the process.</returns>
    public static string ProcessAndReport(string program, string args, string workingDir = null, int? toleratedExitCode = null)
    {
        Log.Debug("Running Process: {Program} {Args}", program, args);
        // Shell execution is turned off because redirecting standard streams requires it. The
        // window settings keep the child process from showing a console.
        ProcessStartInfo processStart = new ProcessStartInfo(program, args);
        processStart.UseShellExecute = false;
        processStart.WindowStyle = ProcessWindowStyle.Hidden;
        processStart.CreateNoWindow = true;
        processStart.RedirectStandardError = true;
        processStart.RedirectStandardOutput = true;
        if (workingDir != null)
        {
            processStart.WorkingDirectory = workingDir;
        }
        Process process = Process.Start(processStart)!;
        // Standard output is read to the end before WaitForExit. Waiting first could block forever
        // if the child fills the pipe buffer while waiting for it to be drained; standard error is
        // drained in the background for the same reason.
        _ = process.StandardError.ReadToEndAsync();
        string processOutputResults = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        ((process.ExitCode != 0 && process.ExitCode != toleratedExitCode) ? new Action<string>(Log.Error) : Log.Debug)($"Process Exit Code: {process.ExitCode} Result: {processOutputResults}");

        return processOutputResults;
    }
}
