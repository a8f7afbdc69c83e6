/*
 * Runs the SQL access test either interactively or as a Windows service. Interactively, it needs
 * exactly one plain-text connection string, prints DBTest messages to the console and returns
 * DBTest's code as the exit code. As a service, the argument is Base64-encoded UTF-8 and is
 * decoded into the static _connStr. ServiceBase.Run then hands control to the Service Control
 * Manager, whose OnStart builds a generic host that runs DBTestWorker. The worker reads _connStr
 * and the file paths from Program's statics, so Main must set them before ServiceBase.Run.
 */
using System.ServiceProcess;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Dratavo.Connect.SQLTest;

public class Program
{
    internal static string _connStr;
    internal static string exeDir;       // dir exe is in
    internal static string filePathLog;
    internal static string filePathResult;

    public static async Task<int> Main(string[] args)
    {
        // Only a single argument is captured; with any other count _connStr stays unset.
        if (args.Length == 1)
        {
            _connStr = args[0];
        }

        if( Environment.UserInteractive )
        {
            Console.WriteLine("Running as a console app.");
            Console.WriteLine($"Received '{args.Length}' arguments.");

            if (args.Length != 1)
            {
                Console.WriteLine("Error - expected 1 argument");
                if (args.Length == 0)
                {
                    Console.WriteLine("Note, this is meant to be called by the Connect installer.");
                }
                return ReturnCodes.CODE_FAIL_ARGS;
            }

            DBTest db = new DBTest();
            db.LogEvent += ( s, lea ) =>
            {
                Console.WriteLine( lea.Message );
            };
            return db.DoTest(_connStr);
        }
        else
        {
            // Log and result files are kept beside the executable.
            exeDir = System.AppDomain.CurrentDomain.BaseDirectory;
            filePathLog = Path.Combine(exeDir, "ServiceLogs.txt");
            filePathResult = Path.Combine(exeDir, "ServiceResult.txt");
            // File.Delete does nothing for a missing file, so each service run starts with empty
            // files and the result file holds only this run's code.
            File.Delete(filePathLog);
            File.Delete(filePathResult);

            Log("Running as a Windows Service. " + DateTime.Now.ToString("o"));

            for (int i = 0; i < args.Length; i++)
            {
                // Only argument lengths are logged, so connection string contents such as
                // passwords never reach the log file.
                Log($"arg[{i}]: <{args[i].Length} chars>");
            }

            // Base64 decode the connection string being passed as the first argument.
            byte[] data = Convert.FromBase64String(_connStr);
            _connStr = System.Text.Encoding.UTF8.GetString(data);

            // This is our interface to the Windows Service Control Manager (SCM)
            ServiceBase.Run(new MyServiceBase(args));
            // This is reached once ServiceBase.Run returns after the service stops; the test
            // result is read from the result file, not from this exit code.
            return 0;
        }
    }

    public static IHostBuilder CreateHostBuilder(string[] args) =>
        Host.CreateDefaultBuilder(args)
            .ConfigureServices((hostContext, services) =>
            {
                services.AddHostedService<DBTestWorker>();
            });

    /// <summary>
    /// filePathLog is set only in the service branch, so only service-side code should call this
    /// method.
    /// </summary>
    public static void Log(string message)
    {
        File.AppendAllText(filePathLog, message + Environment.NewLine);
    }
}   // class

public class MyServiceBase : ServiceBase
{
    private readonly string[] _args;
    private IHost? _host;

    public MyServiceBase( string[] args )
    {
        _args = args;
    }

    protected override async void OnStart(string[] args)
    {
        // The host is built from the arguments Main received, not from the start arguments passed
        // by the Service Control Manager.
        _host = Program.CreateHostBuilder(_args).Build();
        await _host.StartAsync();
    }

    protected override async void OnStop()
    {
        await _host!.StopAsync();
        _host.Dispose();
    }
}

public class DBTestWorker : IHostedService, IDisposable
{
    private readonly ILogger<DBTestWorker> _logger;
    private Timer? _timer;

    public DBTestWorker(ILogger<DBTestWorker> logger)
    {
        _logger = logger;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        Program.Log( "Service is starting." );
        // The timer fires immediately and then every five seconds, and each tick only writes a log
        // line.
        _timer = new Timer( DoWork, null, TimeSpan.Zero, TimeSpan.FromSeconds( 5 ) );

        DBTest db = new DBTest();
        db.LogEvent += ( s, lea ) =>
        {
            Program.Log(lea.Message);
        };

        // The test runs synchronously inside StartAsync, so host startup completes only after the
        // test finishes.
        int retCode = db.DoTest(Program._connStr);
        Program.Log($"result is {retCode}");
        Program.Log("done " + DateTime.Now.ToString("O"));

        // The result file contains just the integer, for example "1" for success.
        File.AppendAllText(Program.filePathResult, retCode.ToString());

        return Task.CompletedTask;
    }

    private void DoWork(object? state)
    {
        _logger.LogInformation("Service is working.");
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Service is stopping.");
        // This stops further timer callbacks without releasing the timer; Dispose does that.
        _timer?.Change(Timeout.Infinite, 0);
        return Task.CompletedTask;
    }

    public void Dispose()
    {
        _timer?.Dispose();
    }
}
