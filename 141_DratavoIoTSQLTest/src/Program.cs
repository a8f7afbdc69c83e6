/*
 * Runs the connection check either as a console program or as a Windows service, and reports the
 * result as a ReturnCodes value. In a console session the single argument is the plain connection
 * string, and DBTest's code becomes the process exit code. Under the service manager the argument
 * is Base64-encoded, and Main decodes it into the shared static _connStr. The hosted DBTestWorker
 * then runs the test once at start, writing progress to ServiceLogs.txt and the code to
 * ServiceResult.txt beside the executable.
 */
using System;
using System.ServiceProcess;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using System.Text;
using System.IO;

namespace Dratavo.IoT.SQLTest
{
    public class Program
    {
        internal static string _connStr;
        internal static string exeDir;
        internal static string filePathLog;
        internal static string filePathResult;
        public static async Task<int> Main(string[] args)
        {
            //for debug purposes, written to file.
            if (args.Length == 1)
            {
                _connStr = args[0];
            }

            //run as a windows service
            //https://learn.microsoft.com/en-us/dotnet/core/extensions/windows-service
            if (Environment.UserInteractive)
            {
                Console.WriteLine("Running as a console app.");
                Console.WriteLine($"Received '{args.Length}' arguments.");
                // Any count other than one returns CODE_FAIL_ARGS (3) before a connection is
                // tried; for example, no arguments prints the installer note and exits with 3.
                if (args.Length != 1)
                {
                    Console.WriteLine("Error - expected 1 argument");
                    //note - currently not expected to be used in this way - meant for testing purposes
                    if (args.Length == 0)
                    {
                        Console.WriteLine("Note, this is meant to be called by the Connect installer.");
                    }

                    return ReturnCodes.CODE_FAIL_ARGS;
                }
                DBTest dBTest = new DBTest();
                dBTest.LogEvent += (s, lea) => Console.WriteLine(lea.Message);
                // The returned code becomes the exit code, for example 1 on success or 5 when the
                // server is not found.
                return dBTest.DoTest(_connStr);
            }

            //output to a file for easier debugging - services don't have access to output and would need extra configuration.
            exeDir = AppDomain.CurrentDomain.BaseDirectory;

            filePathLog = Path.Combine(exeDir, "ServiceLogs.txt");
            filePathResult = Path.Combine(exeDir, "ServiceResult.txt");
            // Deleting both files first means each service run starts them fresh; File.Delete does
            // not throw when a file is missing.
            File.Delete(filePathLog);
            File.Delete(filePathResult);

            // Log must only be called after filePathLog is set, since it appends to that path.
            Log("Running as a Windows Service. " + DateTime.Now.ToString("o"));

            //test args

            for (int i = 0; i < args.Length; i++)
                Log($"arg[{i}]: length {args[i].Length}");

            // In service mode the argument arrives Base64-encoded, and the decoded UTF-8 text
            // replaces _connStr, which DBTestWorker later reads; for example the argument
            // U2VydmVyPXg= decodes to Server=x.
            byte[] data = Convert.FromBase64String(_connStr);
            _connStr = Encoding.UTF8.GetString(data);

            // Run blocks until the service stops, so the 0 returned below is not the test result,
            // which is written to ServiceResult.txt instead.
            ServiceBase.Run(new MyServiceBase(args));
            return 0;
        }
        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args).ConfigureServices((hostContext, services) =>
            {
                services.AddHostedService<DBTestWorker>();
            });
        public static void Log(string message)
        {
            File.AppendAllText(filePathLog, message + Environment.NewLine);
        }
    }

    public class MyServiceBase : ServiceBase
    {
        private readonly string[] _args;
        private IHost _host;

        public MyServiceBase(string[] args)
        {
            _args = args;
        }

        /// <summary>
        /// The arguments passed here are ignored; the host is built from those given to the
        /// constructor.
        /// </summary>
        protected override async void OnStart(string[] args)
        {
            _host = Program.CreateHostBuilder(_args).Build();
            await _host.StartAsync();
        }

        protected override async void OnStop()
        {
            await _host.StopAsync();
            _host.Dispose();
        }
    }

    public class DBTestWorker : IHostedService, IDisposable
    {
        private readonly ILogger<DBTestWorker> _logger;
        private Timer _timer;

        public DBTestWorker(ILogger<DBTestWorker> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Runs the whole test synchronously inside start-up, so the host does not finish starting
        /// until the connection attempt ends. The timer fires DoWork immediately and then every
        /// five seconds, and it only writes a log line.
        /// </summary>
        public Task StartAsync(CancellationToken cancellationToken)
        {
            Program.Log("Service is starting.");

            // Set up a timer to trigger DoWork method every 5 seconds
            _timer = new Timer(DoWork, null, TimeSpan.Zero, TimeSpan.FromSeconds(5));
            DBTest dBTest = new DBTest();
            dBTest.LogEvent += (s, lea) => Program.Log(lea.Message);
            int result = dBTest.DoTest(Program._connStr);
            Program.Log($"result is {result}");

            Program.Log("done " + DateTime.Now.ToString("O"));
            // Only the bare number is appended, for example 4 when the credentials are rejected.
            File.AppendAllText(Program.filePathResult, result.ToString());
            return Task.CompletedTask;
        }

        private void DoWork(object state)
        {
            // This method will be called every 5 seconds
            _logger.LogInformation("Service is working.");
        }

        /// <summary>
        /// Change with Timeout.Infinite stops further DoWork calls; the timer itself is released in
        /// Dispose.
        /// </summary>
        public Task StopAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Service is stopping.");

            // Dispose the timer to stop DoWork method from being called
            _timer?.Change(Timeout.Infinite, 0);

            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }
}
