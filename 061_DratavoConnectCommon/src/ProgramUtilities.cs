/*
 * Helps a program that runs either as a Windows service or in a console. It picks the mode from
 * the interactive state and the command-line flags, starts the service from the application
 * folder, reports a startup flag, and ends the process. The startup flag goes to the debug log and
 * then on to StartupSuccessful.OutputFlag.
 */
using System.ServiceProcess;
using Serilog;

namespace Dratavo.Connect.Common;

public class ProgramUtilities
{
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    
    public const string StartupSuccessfulFlag = "Startup Successful";

    public static void OutputStartupSuccessfulFlag()
    {
        Log.Debug(StartupSuccessfulFlag);
        StartupSuccessful.OutputFlag();
    }

    public static void ForcefullyKillService()
    {
        // NOTE: ServiceBase.Stop() does not kill processes on its own,
        //       so we should do this to ensure we don't have a process left running in TaskManager.
        Task.Factory.StartNew(() =>
        {
            // This method doesn't wait for the task, so the caller goes on while the exit, with
            // code 0, is pending.
            Environment.Exit(0);
        });
    }

    public static bool ShouldRunAsConsole()
    {
        var arguments = Environment.GetCommandLineArgs();
        // GetCommandLineArgs also lists the program path, so "-test" may appear anywhere in the
        // list.
        return Environment.UserInteractive || HasTestArgument(arguments);
    }
    
    public static bool ShouldRunInValidationMode()
    {
        return HasValidationArgument(Environment.GetCommandLineArgs());
    }

    public static void RunAsService(ServiceBase service)
    {
        Log.Debug("Will run as a service");
        // Services don't start in their program folder, so the working directory is set to it
        // here; relative paths then resolve against the application folder.
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        // ServiceBase.Run blocks until the service stops.
        ServiceBase.Run(service);
    }

    public static bool HasTestArgument()
    {
        return HasTestArgument(Environment.GetCommandLineArgs());
    }
    
    private static bool HasTestArgument(string[] arguments)
    {
        // The whole argument must match, ignoring case, so "-TEST" counts but "-tests" does not.
        return arguments.Any(x => x.Equals("-test", StringComparison.InvariantCultureIgnoreCase));
    }
    
    private static bool HasValidationArgument(string[] arguments)
    {
        return arguments.Any(x => x.Equals("--validate", StringComparison.InvariantCultureIgnoreCase));
    }
}
